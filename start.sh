#!/usr/bin/env bash
# Serves the example site (or the site folder given) on 127.0.0.1:PORT until stopped: fastcgi-mono-server4
# runs the site and nginx passes every request to it, but for the map control stand-in, which it serves
# from stubs/. Stops both when it ends.
# Usage: ./start.sh PORT [SITE_DIR]
set -eu
port=${1:?usage: ./start.sh PORT [SITE_DIR]}
root=$(cd "$(dirname "$0")" && pwd)
site=$(cd "${2:-$root/example}" && pwd)
run=$(mktemp -d)
trap 'exit 0' INT TERM
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$run"' EXIT
cat > "$run/nginx.conf" <<CONF
user root;
pid $run/nginx.pid;
error_log stderr;
events {}
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    server {
        listen 127.0.0.1:$port;
        root $site;
        location = /stubs/mapcontrol.js {
            alias $root/stubs/mapcontrol.js;
            default_type application/javascript;
        }
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass unix:$run/fastcgi.sock;
        }
    }
}
CONF
fastcgi-mono-server4 /applications=/:"$site" /socket=unix:"$run/fastcgi.sock" &
nginx -c "$run/nginx.conf" -g 'daemon off;' &
wait -n
