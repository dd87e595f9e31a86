#!/bin/bash
# Runs the program against the stand-in Sensor Stick (stubs/StandInStick): builds both and
# the pty library, links them over a socat pty pair and ends the stand-in and socat when
# the program closes.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -o stubs/ptyserial.so stubs/ptyserial.c -ldl
dotnet build -v q -nologo SensorStickGui.sln > /dev/null
link=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$link"' EXIT
socat pty,raw,echo=0,link="$link/stick" pty,raw,echo=0,link="$link/gui" &
while [ ! -e "$link/stick" ] || [ ! -e "$link/gui" ]; do sleep 0.1; done
export LD_PRELOAD=$PWD/stubs/ptyserial.so
mono stubs/StandInStick/bin/Debug/net48/StandInStick.exe "$link/stick" &
mono src/bin/Debug/net48/SensorStickGui.exe "$link/gui"
