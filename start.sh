#!/usr/bin/env bash
# Starts the whole site on this machine: PostgreSQL + the SQL Server stand-in (fresh database loaded from
# src/App_Data/quaveria.sql), the SMS/WeChat stand-in, fastcgi-mono-server4 and nginx. Prints the URLs.
set -e
ROOT=$(cd "$(dirname "$0")" && pwd)
RUN=$ROOT/.run
mkdir -p "$RUN"
export MONO_IOMAP=all

[ -f "$ROOT/src/bin/quaveria.dll" ] || dotnet build "$ROOT/src/quaveria.csproj" -v q -nologo
[ -d "$ROOT/src/admin/js/node_modules" ] || npm install --prefix "$ROOT/src/admin/js" --no-audit --no-fund

bash "$ROOT/stubs/SqlServer/start.sh" "$ROOT"

for name in outside fastcgi; do
    [ -f "$RUN/$name.pid" ] && kill "$(cat "$RUN/$name.pid")" 2>/dev/null || true
done
[ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
sleep 1

python3 "$ROOT/stubs/Outside/outside.py" > "$RUN/outside.log" 2>&1 &
echo $! > "$RUN/outside.pid"

fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:9000 > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"

cat > "$RUN/nginx.conf" <<CONF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 256; }
http {
    access_log $RUN/nginx-access.log;
    client_body_temp_path $RUN/nginx-body;
    fastcgi_temp_path $RUN/nginx-fastcgi;
    proxy_temp_path $RUN/nginx-proxy;
    uwsgi_temp_path $RUN/nginx-uwsgi;
    scgi_temp_path $RUN/nginx-scgi;
    client_max_body_size 100m;
    server {
        listen 127.0.0.1:8080;
        root $ROOT/src;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_read_timeout 300;
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
nginx -c "$RUN/nginx.conf" -p "$RUN"

for i in $(seq 1 120); do
    code=$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:8080/admin/page/login.aspx || true)
    [ "$code" = "200" ] && break
    sleep 2
done
echo "Site:        http://127.0.0.1:8080/admin/page/login.aspx  (admin / admin123)"
echo "Web API:     http://127.0.0.1:8080/api/{controller}/{action}  (POST, JSON)"
echo "API docs:    http://127.0.0.1:8080/swagger/ui/index"
echo "Stand-ins:   SQL Server 127.0.0.1:14330, SMS/WeChat http://127.0.0.1:8091/received"
