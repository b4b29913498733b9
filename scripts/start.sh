#!/usr/bin/env bash
# The README's start command: installs what is missing, builds, starts MariaDB and both
# stand-ins, the web service under fastcgi-mono-server4 (127.0.0.1:9000) and nginx in front of it
# on http://127.0.0.1:8080/. Ctrl-C stops them all.
set -euo pipefail
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
RUN="$ROOT/.run"
cd "$ROOT"
bash scripts/install.sh
dotnet build BackEnd.slnx
bash scripts/services.sh start
mkdir -p "$RUN/nginx" "$RUN/logs" "$RUN/files"

stop_all() {
  for p in nginx fastcgi; do
    [ -f "$RUN/$p.pid" ] && kill "$(cat "$RUN/$p.pid")" 2>/dev/null || true
    rm -f "$RUN/$p.pid"
  done
  bash "$ROOT/scripts/services.sh" stop
}
trap stop_all EXIT
trap 'exit 0' INT TERM

cd "$ROOT/WebService"
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$ROOT/WebService" \
  /socket=tcp:127.0.0.1:9000 >"$RUN/fastcgi.log" 2>&1 </dev/null &
echo $! >"$RUN/fastcgi.pid"

cat >"$RUN/nginx/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx/nginx.pid;
error_log $RUN/logs/nginx-error.log;
events {}
http {
  access_log $RUN/logs/nginx-access.log;
  client_body_temp_path $RUN/nginx/body;
  fastcgi_temp_path $RUN/nginx/fastcgi;
  proxy_temp_path $RUN/nginx/proxy;
  uwsgi_temp_path $RUN/nginx/uwsgi;
  scgi_temp_path $RUN/nginx/scgi;
  server {
    listen 127.0.0.1:8080;
    root $ROOT/WebService;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:9000;
    }
  }
}
CONF
nohup nginx -c "$RUN/nginx/nginx.conf" >"$RUN/logs/nginx.out" 2>&1 </dev/null &
echo $! >"$RUN/nginx.pid"
echo "web service: http://127.0.0.1:8080/api/en/categories  (Ctrl-C stops everything)"
wait
