#!/usr/bin/env bash
# Stand-in for a serial line with a Modbus device on it: socat links two pseudo-terminals, the
# device (device.py) serves one end, and the command given runs with the other end in MODBUS_PORT
# and ptyshim.c in LD_PRELOAD so that Mono's SerialPort opens it. Usage: bash stubs/run.sh CMD...
set -u
stubs=$(cd "$(dirname "$0")" && pwd)
tmp=$(mktemp -d)
gcc -shared -fPIC -o "$tmp/ptyshim.so" "$stubs/ptyshim.c" -ldl || exit 1
socat pty,raw,echo=0,link="$tmp/A" pty,raw,echo=0,link="$tmp/B" &
line=$!
for i in $(seq 50); do [ -e "$tmp/A" ] && [ -e "$tmp/B" ] && break; sleep 0.1; done
/usr/bin/python3 "$stubs/device.py" "$tmp/B" &
device=$!
for i in $(seq 100); do ls -l /proc/$device/fd 2>/dev/null | grep -q "$(readlink "$tmp/B")$" && break; sleep 0.1; done
MODBUS_PORT="$tmp/A" LD_PRELOAD="$tmp/ptyshim.so" "$@"
re=$?
kill $device $line 2>/dev/null
wait 2>/dev/null
rm -rf "$tmp"
exit $re
