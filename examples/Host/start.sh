#!/bin/sh
# The start: builds, starts the site stand-in, runs the host with the extension, its web requests
# going through the stand-in, and stops the stand-in when the host closes.
set -e
cd "$(dirname "$0")/../.."
dotnet build AlbumDownloader.slnx -nologo -v q
port=${SITES_PORT:-8181}
SITES_PORT=$port mono stubs/Sites/bin/Debug/net48/Sites.exe &
sites=$!
trap 'kill $sites' EXIT
http_proxy=http://127.0.0.1:$port mono examples/Host/bin/Debug/net48/Host.exe
