#!/usr/bin/env bash
# Builds the site and the stand-ins, starts PostgreSQL, the SQL Server stand-in and the site, and
# serves http://localhost:8080/Default.aspx until stopped.
set -e
cd "$(dirname "$0")"
service postgresql start
psql -d postgres -c '' 2>/dev/null || su postgres -c 'createuser -s root'
psql -d TestDb -c '' 2>/dev/null || { createdb TestDb; psql -q -d TestDb -f db/TestDb.sql; }
dotnet build src
dotnet build stubs/SqlServer
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 'Host=/var/run/postgresql;Database=TestDb;Username=root' &
fastcgi-mono-server4 "/applications=/:$PWD/src" /socket=tcp:127.0.0.1:9000 &
exec nginx -c "$PWD/nginx.conf"
