#!/usr/bin/env bash
# Stand-in device: builds the boot loader stand-in and the ioctl library, joins the stand-in to a
# pseudo-terminal that Mono lists as a serial port ($DEVICE_PORT), runs the given command with the
# library preloaded, and stops the device when the command ends.
set -e
here=$(cd "$(dirname "$0")" && pwd)
export DEVICE_PORT=${DEVICE_PORT:-/dev/ttyUSB90} DEVICE_FLASH=${DEVICE_FLASH:-/tmp/device-flash.bin}
dotnet build -v q -nologo "$here/Device.csproj" -o "$here/bin/out" >/dev/null
gcc -shared -fPIC -o "$here/bin/ptyioctl.so" "$here/ptyioctl.c" -ldl
rm -f "$DEVICE_PORT"
socat pty,raw,echo=0,link="$DEVICE_PORT" EXEC:"mono $here/bin/out/Device.exe $DEVICE_FLASH" &
trap 'kill $!' EXIT
while [ ! -e "$DEVICE_PORT" ]; do kill -0 $!; sleep 0.1; done
LD_PRELOAD="$here/bin/ptyioctl.so" "$@"
