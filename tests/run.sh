#!/usr/bin/env bash
# Builds Torbetor and runs all its tests under Mono. The device tests talk to the CTL3 stand-in
# (stubs/ctl3/ctl3.py) through Mono's SerialPort, which needs the pty shim preloaded.
set -euo pipefail
cd "$(dirname "$0")/.."
gcc -shared -fPIC -o stubs/ctl3/ptyshim.so stubs/ctl3/ptyshim.c -ldl
LD_PRELOAD="$PWD/stubs/ctl3/ptyshim.so" dotnet test tests/Torbetor.Tests.csproj
