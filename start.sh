#!/usr/bin/env bash
# Starts the program on 127.0.0.1: nginx on the Port setting (SYLERO.CarManager.ServiceHost/App_Data/ServiceConfig.json)
# in front of fastcgi-mono-server4 on Port+2; the application's socket server listens on Port+1.
set -e
cd "$(dirname "$0")"
root=$PWD
site=$root/SYLERO.CarManager.ServiceHost
run=$root/run
[ -f "$site/bin/SYLERO.CarManager.ServiceHost.dll" ] || dotnet build "$site" -v q
port=$(sed -n 's/.*"Port": *"\([0-9]*\)".*/\1/p' "$site/App_Data/ServiceConfig.json")
fcgi=$((port + 2))
mkdir -p "$run"
cat > "$run/nginx.conf" <<CONF
daemon off;
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
    access_log off;
    client_body_temp_path $run/client_body;
    proxy_temp_path $run/proxy;
    fastcgi_temp_path $run/fastcgi;
    uwsgi_temp_path $run/uwsgi;
    scgi_temp_path $run/scgi;
    server {
        listen 127.0.0.1:$port;
        root $site;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$fcgi;
        }
    }
}
CONF
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fcgi > "$run/fastcgi.log" 2>&1 &
trap 'kill $! 2>/dev/null' EXIT
nginx -c "$run/nginx.conf"
