#!/usr/bin/env bash
# Starts OpenExcel under Mono, with the stand-ins from stubs/: the Excel stand-in on MONO_PATH and
# the user32 stand-in preloaded, and MONO_IOMAP=all, so that the program's Windows paths (the default
# log path) keep their folders. Build first (bash test.sh). Arguments go to the program as they are.
here=$(cd "$(dirname "$0")" && pwd)
export MONO_PATH="$here/stubs/Excel/bin/Debug/net48${MONO_PATH:+:$MONO_PATH}"
export MONO_IOMAP=all
export LD_PRELOAD="$here/stubs/user32/libuser32.so${LD_PRELOAD:+:$LD_PRELOAD}"
exec mono "$here/src/bin/Debug/net48/OpenExcel.exe" "$@"
