#!/usr/bin/env bash
# Starts the project's private MariaDB (the data behind the SQL Server stand-in, stubs/SqlServer):
# a fresh datadir under <repo>/.run/mariadb (wiped each run), mariadbd on 127.0.0.1:3307 in the
# background (pid in .run/mariadb.pid, log in .run/mariadb.log), database BackEnd, TCP user
# backend/backend, then every DataLayer/sql/*.sql loaded in file-name order.
# Usage: scripts/mariadb.sh          start (stops one this script started before)
#        scripts/mariadb.sh stop     stop it
set -euo pipefail
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
RUN="$ROOT/.run"; DATA="$RUN/mariadb"; PIDFILE="$RUN/mariadb.pid"; LOG="$RUN/mariadb.log"
PORT="${MARIADB_PORT:-3307}"; SOCK="$DATA/mysqld.sock"
DB=BackEnd; DBUSER=backend; DBPASS=backend

stop() {
  if [ -f "$PIDFILE" ]; then
    local pid; pid="$(cat "$PIDFILE")"
    if kill -0 "$pid" 2>/dev/null; then
      kill "$pid"
      for _ in $(seq 1 100); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
    fi
    rm -f "$PIDFILE"
  fi
}

if [ "${1:-}" = stop ]; then stop; exit 0; fi

if ! command -v mariadbd >/dev/null && [ ! -x /usr/sbin/mariadbd ]; then
  apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server mariadb-client
fi
PATH="$PATH:/usr/sbin"

stop
mkdir -p "$RUN"
rm -rf "$DATA"; mkdir -p "$DATA"
mariadb-install-db --no-defaults --user=root --datadir="$DATA" --auth-root-authentication-method=socket >"$RUN/mariadb-install.log" 2>&1

nohup mariadbd --no-defaults --user=root --datadir="$DATA" --socket="$SOCK" --pid-file="$DATA/mariadbd.pid" \
  --bind-address=127.0.0.1 --port="$PORT" --skip-name-resolve --character-set-server=utf8mb4 \
  --collation-server=utf8mb4_general_ci --log-error="$LOG" </dev/null >/dev/null 2>&1 &
echo $! >"$PIDFILE"

client() { mariadb --no-defaults --socket="$SOCK" -uroot "$@"; }
for _ in $(seq 1 300); do
  client -e 'SELECT 1' >/dev/null 2>&1 && break
  kill -0 "$(cat "$PIDFILE")" 2>/dev/null || { echo "mariadbd died, see $LOG" >&2; tail -20 "$LOG" >&2; exit 1; }
  sleep 0.1
done
client -e 'SELECT 1' >/dev/null

client <<SQL
CREATE DATABASE \`$DB\` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER '$DBUSER'@'127.0.0.1' IDENTIFIED BY '$DBPASS';
CREATE USER '$DBUSER'@'localhost' IDENTIFIED BY '$DBPASS';
GRANT ALL PRIVILEGES ON \`$DB\`.* TO '$DBUSER'@'127.0.0.1';
GRANT ALL PRIVILEGES ON \`$DB\`.* TO '$DBUSER'@'localhost';
SQL

shopt -s nullglob
while IFS= read -r f; do
  [ -n "$f" ] || continue
  client --default-character-set=utf8mb4 "$DB" <"$f" || { echo "loading $f failed" >&2; exit 1; }
done < <(printf '%s\n' "$ROOT"/DataLayer/sql/*.sql | LC_ALL=C sort)
echo "MariaDB running: pid $(cat "$PIDFILE") (in $PIDFILE), 127.0.0.1:$PORT, database $DB, user $DBUSER/$DBPASS"
