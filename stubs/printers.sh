#!/bin/bash
# Stand-in printers: installs the jobfile CUPS backend, starts cupsd when it isn't running, and adds
# the queues Kitchen and Counter, which keep each job as a PostScript file in the folder given
# (default: run/printed beside stubs/).
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=$(realpath -m "${1:-$here/../run/printed}")
mkdir -p "$out"
install -m 0700 "$here/jobfile" /usr/lib/cups/backend/jobfile
lpstat -r 2>/dev/null | grep -q "is running" || cupsd
for i in $(seq 50); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.2; done
for queue in Kitchen Counter; do
    lpadmin -p "$queue" -E -v "jobfile:$out"
done
