#!/usr/bin/env bash
# Runs a command against the stand-in for the video sites (SiteStandIn/Program.cs).
# Usage: stubs/with-sites.sh FOLDER COMMAND...
# Builds and starts the stand-in on FOLDER, points HTTPS_PROXY, HTTP_PROXY and SSL_CERT_FILE at it
# for COMMAND only, runs COMMAND, stops the stand-in and exits with COMMAND's status.
set -u
here=$(cd "$(dirname "$0")" && pwd)
folder=$(cd "$1" && pwd)
shift
work=$(mktemp -d)
dotnet build "$here/SiteStandIn" -nologo -v q >"$work/build.log" || { cat "$work/build.log"; exit 1; }
dotnet "$here/SiteStandIn/bin/Debug/net10.0/SiteStandIn.dll" "$folder" "$work/ca.pem" >"$work/port" 2>"$work/requests.log" &
pid=$!
for _ in $(seq 300)
do
    [ -s "$work/port" ] && break
    sleep 0.1
done
proxy="http://127.0.0.1:$(head -n 1 "$work/port")"
HTTPS_PROXY=$proxy HTTP_PROXY=$proxy SSL_CERT_FILE=$work/ca.pem "$@"
status=$?
kill "$pid"
rm -rf "$work"
exit $status
