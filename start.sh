#!/bin/bash
# Starts the built program (dotnet build src) with its arguments, as the ordinary user ssu, under Xvfb:
#   bash start.sh [-check|-download|-install|-stop|-reset|-show|-clear|-BELMETOR]
# Run it as root: it makes the user, the Belmetor folder (Program.ErrorInfo) and ProgramData (/var/lib/ssu).
set -e
bin="$(cd "$(dirname "$0")" && pwd)/src/bin/Debug/net48"
id ssu >/dev/null 2>&1 || useradd -m ssu
install -d -o ssu /usr/share/Belmetor /var/lib/ssu
exec runuser -u ssu -- env SystemRoot='C:\Windows' ProgramData=/var/lib/ssu MONO_IOMAP=all LD_LIBRARY_PATH="$bin" \
  xvfb-run -a mono "$bin/ScannerSoftwareUpdater.exe" "$@"
