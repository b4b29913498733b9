#!/usr/bin/env bash
# Starts (or stops) what the data layer and the voucher jobs need: MariaDB loaded fresh from
# 001_DataLayer/sql, the SQL Server stand-in on 127.0.0.1:14330 and the voucher provider stand-in
# on 127.0.0.1:8093. Build first (dotnet build BackEnd.slnx).
# Usage: scripts/services.sh start | stop
set -euo pipefail
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
RUN="$ROOT/.run"; mkdir -p "$RUN"

stop_one() {
  [ -f "$RUN/$1.pid" ] && kill "$(cat "$RUN/$1.pid")" 2>/dev/null || true
  rm -f "$RUN/$1.pid"
}

wait_port() {
  for _ in $(seq 1 300); do
    (echo >"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
    sleep 0.1
  done
  echo "nothing answers on port $1, see $RUN/$2.log" >&2; tail -20 "$RUN/$2.log" >&2; return 1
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
wait_port 14330 sqlserver
wait_port 8093 voucherapi
echo "services up: MariaDB 3307, SQL Server stand-in 14330, voucher stand-in 8093"
