#!/usr/bin/env bash
# Serves a gallery folder with the web module in it: nginx in front of mono's FastCGI server, on 127.0.0.1.
#   serve-gallery.sh layout DIR        lays DIR out as ImageCollection.EnsureFileSystem does (from a repository build)
#   serve-gallery.sh start DIR [PORT]  serves DIR on http://127.0.0.1:PORT/ (8080 by default)
#   serve-gallery.sh stop              stops the host that start began
set -eu
here=$(cd "$(dirname "$0")" && pwd)
state=${PHOTOMILL_HOST_STATE:-/tmp/photomill-gallery-host}

case "${1:-}" in
layout)
    dir=$2
    templates="$here/../../PhotoKioskGenerator/Templates"
    mkdir -p "$dir/bin"
    cp -r "$templates/htdocs/." "$dir/"
    [ -e "$dir/index.htm" ] || cp "$templates/page_construction.htm" "$dir/index.htm"
    for dll in Newtonsoft.Json PhotoMillWebModule PhotoMillShared Priveria.Extensions.System; do
        cp "$here/../bin/Debug/net48/$dll.dll" "$dir/bin/"
    done
    ;;
start)
    dir=$(cd "$2" && pwd)
    port=${3:-8080}
    fastcgi=$((port + 1))
    mkdir -p "$state"
    cat > "$state/nginx.conf" <<CONF
worker_processes 1;
pid $state/nginx.pid;
error_log $state/error.log;
events { }
http {
    access_log off;
    client_body_temp_path $state;
    server {
        listen 127.0.0.1:$port;
        root $dir;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$fastcgi;
        }
    }
}
CONF
    nohup fastcgi-mono-server4 /socket=tcp:127.0.0.1:$fastcgi /applications=/:"$dir" > "$state/fastcgi.log" 2>&1 &
    echo $! > "$state/fastcgi.pid"
    nginx -c "$state/nginx.conf"
    echo "Serving $dir on http://127.0.0.1:$port/"
    ;;
stop)
    [ -f "$state/nginx.pid" ] && kill "$(cat "$state/nginx.pid")" 2>/dev/null || true
    [ -f "$state/fastcgi.pid" ] && kill "$(cat "$state/fastcgi.pid")" 2>/dev/null || true
    rm -f "$state/nginx.pid" "$state/fastcgi.pid"
    ;;
*)
    echo "usage: $0 layout DIR | start DIR [PORT] | stop" >&2
    exit 2
    ;;
esac
