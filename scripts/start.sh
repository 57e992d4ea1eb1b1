#!/usr/bin/env bash
# Starts the back end: the database as for the tests (scripts/db.sh), the build into web/bin, then
# Debian's mono-fastcgi-server4 behind nginx, both on 127.0.0.1 (port $PORT, 8080 unless set), with
# the application (the folder web/) at /api/ylfn: two levels deep, as DeleteFile's "../../" expects.
# "bash scripts/start.sh stop" stops both.
set -euo pipefail
cd "$(dirname "$0")/.."
root=$(pwd)
run=$root/web/run
PORT=${PORT:-8080}
stop() {
    [ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null || true
    [ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null || true
    rm -f "$run"/*.pid
}
stop
[ "${1:-}" = stop ] && { echo "stopped"; exit 0; }
bash scripts/db.sh
dotnet build src -c Release -o web/bin -v q -nologo | grep -E " error " || true
mkdir -p "$run/tmp"
cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
    access_log off;
    client_max_body_size 20m;
    client_body_temp_path $run/tmp/body;
    fastcgi_temp_path $run/tmp/fastcgi;
    proxy_temp_path $run/tmp/proxy;
    uwsgi_temp_path $run/tmp/uwsgi;
    scgi_temp_path $run/tmp/scgi;
    server {
        listen 127.0.0.1:$PORT;
        root $root/web;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
nohup fastcgi-mono-server4 --applications=/api/ylfn:"$root/web" --socket=tcp:127.0.0.1:9000 >"$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
nginx -c "$run/nginx.conf"
for i in $(seq 30); do
    curl -sf -o /dev/null "http://127.0.0.1:$PORT/api/ylfn/Ylfn.ashx?action=GetYlfnList" && break
    sleep 1
done
echo "serving http://127.0.0.1:$PORT/api/ylfn/Ylfn.ashx (stop: bash scripts/start.sh stop)"
