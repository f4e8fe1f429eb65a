#!/bin/bash
# Builds the program and its tests, then runs the tests under Mono and Xvfb as the ordinary user ssu.
# Run it as root: it makes the user and the Belmetor folder that Program.ErrorInfo writes to.
set -e
cd "$(dirname "$0")/.."
dotnet build tests/ScannerSoftwareUpdater.Tests/ScannerSoftwareUpdater.Tests.csproj
id ssu >/dev/null 2>&1 || useradd -m ssu
install -d -o ssu /usr/share/Belmetor
bin=$(mktemp -d)
cp -r tests/ScannerSoftwareUpdater.Tests/bin/Debug/net48/. "$bin"
chown -R ssu "$bin"
runuser -u ssu -- env SystemRoot='C:\Windows' MONO_IOMAP=all LD_LIBRARY_PATH="$bin" \
  xvfb-run -a mono "$bin/xunit.console.exe" "$bin/ScannerSoftwareUpdater.Tests.dll" -noshadow
