#!/bin/bash
# Builds Program, makes its database when missing and serves web/ on http://127.0.0.1:8080 (Ctrl-C stops it).
cd "$(dirname "$0")"
dotnet build Program.slnx -v q --nologo || exit 1
mkdir -p web/App_Data
[ -f web/App_Data/NIX.db ] || cat sql/Program.sql stubs/signin.sql | sqlite3 web/App_Data/NIX.db || exit 1
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:$PWD/web /socket=tcp:127.0.0.1:9000 2> server.log &
trap "kill $!" EXIT
nginx -p $PWD -c nginx.conf
