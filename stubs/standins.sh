#!/usr/bin/env bash
# Runs a command beside the stand-ins of stubs/: the TSIC184 drives 1, 2 and 3 on a pseudo-terminal
# (its name in TSIC184_PORT, for the program's port box) with stubs/ptyshim.so preloaded, so that
# Mono's SerialPort opens it, and the SQL Server stand-in on port 1433 (its databases in
# SQLSERVER_DATA). Stops the stand-ins when the command ends.
# Usage: bash stubs/standins.sh COMMAND...
set -e
cd "$(dirname "$0")/.."
gcc -shared -fPIC -o stubs/ptyshim.so stubs/ptyshim.c -ldl
export TSIC184_PORT="${TSIC184_PORT:-${TMPDIR:-/tmp}/velocimetradv-tsic184}"
log="${TMPDIR:-/tmp}/velocimetradv-standins.log"
python3 stubs/tsic184.py "$TSIC184_PORT" 1 2 3 > "$log" 2>&1 &
pids=$!
export SQLSERVER_DATA="${SQLSERVER_DATA:-${TMPDIR:-/tmp}/velocimetradv-sql}"
python3 stubs/sqlserver.py "$SQLSERVER_DATA" >> "$log" 2>&1 &
pids="$pids $!"
trap 'kill $pids 2>/dev/null' EXIT
for i in $(seq 50); do [ -e "$TSIC184_PORT" ] && (exec 3<> /dev/tcp/127.0.0.1/1433) 2> /dev/null && break; sleep 0.1; done
echo "TSIC184 stand-in port (type it into the program's port box): $TSIC184_PORT (requests logged to $log)"
echo "SQL Server stand-in: port 1433, login sa with an empty password, databases in $SQLSERVER_DATA"
LD_PRELOAD="$PWD/stubs/ptyshim.so" "$@"
