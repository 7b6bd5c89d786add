#!/usr/bin/env bash
# Builds and starts the server stand-in and the client together. The client opens its window
# (under xvfb-run when there is no display); the stand-in runs in this terminal and reads its
# commands there. Arguments go to the client, e.g. "Second.ini AccountID=Second" for a second one.
set -e
cd "$(dirname "$0")"
dotnet build -nologo -v q Client/Client.csproj
dotnet build -nologo -v q stubs/Server/Server.csproj
dotnet build -nologo -v q stubs/McpBridge/McpBridge.csproj
export MONO_IOMAP=all
client=(mono Client/bin/Debug/net48/Client.exe "$@")
[ -n "$DISPLAY" ] || client=(xvfb-run -a "${client[@]}")
(sleep 1; exec "${client[@]}") &
launched=$!
trap 'pkill -P $launched 2>/dev/null || true; kill $launched 2>/dev/null || true' EXIT
mono stubs/Server/bin/Debug/net48/Server.exe
