#!/usr/bin/env bash
# Stand-in for the serial unit: builds modemlines.so for LD_PRELOAD and, given a /dev/ttyUSB* name,
# links a pseudo-terminal there and prints every command that arrives, one a line.
set -e
here=$(cd "$(dirname "$0")" && pwd)
[ "$here/modemlines.so" -nt "$here/modemlines.c" ] || gcc -shared -fPIC -o "$here/modemlines.so" "$here/modemlines.c" -ldl
[ -z "${1:-}" ] || exec socat -u pty,link="$1",raw,echo=0,cr STDOUT
