#!/usr/bin/env bash
# Builds the site and serves http://localhost:8080/Default.aspx until stopped.
set -e
cd "$(dirname "$0")"
dotnet build src
fastcgi-mono-server4 "/applications=/:$PWD/src" /socket=tcp:127.0.0.1:9000 &
exec nginx -c "$PWD/nginx.conf"
