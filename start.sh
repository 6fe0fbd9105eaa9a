#!/usr/bin/env bash
# Starts the SQL Server stand-in (port 1433) and the web services stand-in (port 8090) with their data folders
# under /tmp/fenviza, then FenviZa.exe as the README's "Start" says. Ctrl+C stops all three.
set -u
raiz=$(cd "$(dirname "$0")" && pwd)
bin=$raiz/Principal/bin/Debug
d=/tmp/fenviza
mkdir -p $d/sql $d/web $d/log $d/backup $d/impressao $d/bilhetes
export LANG=pt_BR.UTF-8 MONO_IOMAP=all
trap 'kill $(jobs -p) 2>/dev/null; exit' EXIT INT TERM
# All three from /: the backup file the SQL stand-in writes must be where FenviZa.exe looks for it.
cd /
mono "$raiz/stubs/SqlServerStandIn/bin/Debug/SqlServerStandIn.exe" 1433 $d/sql &
mono "$raiz/stubs/WebServicesStandIn/bin/Debug/WebServicesStandIn.exe" 8090 $d/web &
for p in 1433 8090; do until (exec 3<>/dev/tcp/127.0.0.1/$p) 2>/dev/null; do sleep 0.5; done; done
MONO_PATH="$bin" MONO_EVENTLOG_TYPE=local:$d/log mono "$bin\\FenviZa.exe" &
wait $!
