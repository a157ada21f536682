#!/usr/bin/env bash
# Builds the program, the stand-ins in stubs/ and the tests, then runs the tests under Mono on a
# virtual display (xvfb-run), with the user32 stand-in preloaded.
set -euo pipefail
cd "$(dirname "$0")"
gcc -shared -fPIC -Wl,-soname,libuser32.so -o stubs/user32/libuser32.so stubs/user32/user32.c
# the tests reference the program and the Excel stand-in, so this builds all three
dotnet build tests/OpenExcel.Tests/OpenExcel.Tests.csproj
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: *//')
LD_PRELOAD="$PWD/stubs/user32/libuser32.so" xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
	tests/OpenExcel.Tests/bin/Debug/net48/OpenExcel.Tests.dll -noappdomain
