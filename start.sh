#!/bin/bash
# Starts PrintKOT here: builds it, sets up the printer stand-in (printed jobs land in run/printed),
# starts the POS server stand-in on port 8080 in the background (jobs in run/jobs, its log in
# run/pos-server.log; the example job is queued for restaurant 7 on the first start), and runs
# PrintKOT.exe under mono with the console stand-in preloaded. The server ends with the program.
set -e
root=$(cd "$(dirname "$0")" && pwd)
cd "$root"
dotnet build src -nologo -v q
gcc -shared -fPIC -Wl,-soname,libuser32.so -o stubs/libuser32.so stubs/console.c
bash stubs/printers.sh run/printed
if [ ! -d run/jobs ]; then
    mkdir -p run/jobs/7
    cp stubs/example-job.json run/jobs/7/
fi
python3 stubs/pos_server.py 8080 run/jobs > run/pos-server.log 2>&1 &
server=$!
trap "kill $server 2>/dev/null" EXIT
cd src/bin/Debug/net48
LD_PRELOAD="$root/stubs/libuser32.so" mono PrintKOT.exe
