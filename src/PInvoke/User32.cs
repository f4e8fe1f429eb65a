/*
 * Declares two user32 calls and their flag values, used to register a named window message and
 * broadcast it to other applications. The enums are [Flags], so values can be OR-ed, e.g.
 * BSF_IGNORECURRENTTASK keeps the sender from receiving its own broadcast.
 */
using System;
using System.Runtime.InteropServices;

namespace ScannerSoftwareUpdater.PInvoke
{
    static class User32
    {
        [Flags]
        public enum MessageBroadcastFlags : uint
        {
            BSF_QUERY = 0x00000001,
            BSF_IGNORECURRENTTASK = 0x00000002,
            BSF_FORCEIFHUNG = 0x00000020,
        }

        [Flags]
        public enum MessageBroadcastRecipients : uint
        {
            BSM_APPLICATIONS = 0x00000008,
        }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int BroadcastSystemMessage(MessageBroadcastFlags flags, ref MessageBroadcastRecipients lpInfo, uint Msg, IntPtr wParam, IntPtr lParam);
    }
}
