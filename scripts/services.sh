#!/usr/bin/env bash
# Starts (or stops) what the data layer and the voucher jobs need: MariaDB loaded fresh from
# DataLayer/sql, the SQL Server stand-in on 127.0.0.1:14330 and the voucher provider stand-in
# on 127.0.0.1:8093. Build first (dotnet build BackEnd.slnx).
# Usage: scripts/services.sh start | stop
set -euo pipefail
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
RUN="$ROOT/.run"; mkdir -p "$RUN"

stop_one() {
  [ -f "$RUN/$1.pid" ] && kill "$(cat "$RUN/$1.pid")" 2>/dev/null || true
  rm -f "$RUN/$1.pid"
}

# Waits for the stand-in's "listening on" line: a connection made while HttpListener starts can
# crash it, so the port is not probed.
wait_listening() {
  for _ in $(seq 1 300); do
    grep -q "listening on" "$RUN/$1.log" 2>/dev/null && return 0
    sleep 0.1
  done
  echo "$1 did not start, see $RUN/$1.log" >&2; tail -20 "$RUN/$1.log" >&2; return 1
}

if [ "${1:-start}" = stop ]; then
  stop_one sqlserver; stop_one voucherapi; bash "$ROOT/scripts/mariadb.sh" stop
  exit 0
fi

stop_one sqlserver; stop_one voucherapi
bash "$ROOT/scripts/mariadb.sh"
nohup dotnet "$ROOT/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" >"$RUN/sqlserver.log" 2>&1 </dev/null &
echo $! >"$RUN/sqlserver.pid"
nohup dotnet "$ROOT/stubs/VoucherApi/bin/Debug/net10.0/VoucherApi.dll" >"$RUN/voucherapi.log" 2>&1 </dev/null &
echo $! >"$RUN/voucherapi.pid"
wait_listening sqlserver
wait_listening voucherapi
echo "services up: MariaDB 3307, SQL Server stand-in 14330, voucher stand-in 8093"
