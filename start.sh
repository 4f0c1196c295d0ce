#!/bin/bash
# Starts the service on http://127.0.0.1:8080/Service1.asmx: fastcgi-mono-server4 behind nginx, against MariaDB.
set -e
cd "$(dirname "$0")"
bash setup.sh
dotnet build src
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap exit INT TERM
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD" -c nginx.conf -g 'daemon off;' &
wait
