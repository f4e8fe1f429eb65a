/*
 * Computes CRC-32 as a HashAlgorithm, one byte at a time, from a 256-entry table built once per
 * process. HashCore folds each byte into the running crc; HashFinal inverts it and returns it as
 * four bytes in the machine's byte order.
 */
using System;
using System.Security.Cryptography;

namespace ScannerSoftwareUpdater
{
    /// <summary>
    /// Standard CRC-32 (reflected polynomial 0xEDB88320); the hash bytes read with BitConverter.ToUInt32 give the CRC
    /// </summary>
    public class CRC32 : HashAlgorithm
    {
        private static readonly uint[] Table = new uint[256];
        private uint crc;

        static CRC32()
        {
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    // One step of reflected polynomial division: shift right, and XOR in the
                    // polynomial when the bit shifted out was 1.
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                Table[i] = c;
            }
        }

        public CRC32()
        {
            HashSizeValue = 32;
            Initialize();
        }

        public override void Initialize()
        {
            crc = 0xFFFFFFFF;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            for (int i = ibStart; i < ibStart + cbSize; i++)
            {
                crc = Table[(crc ^ array[i]) & 0xFF] ^ (crc >> 8);
            }
        }

        protected override byte[] HashFinal()
        {
            return BitConverter.GetBytes(~crc);
        }
    }
}
