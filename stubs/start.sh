#!/usr/bin/env bash
# Starts the program against the platform stand-in: builds if needed, starts the stand-in on
# 127.0.0.1:8080 (the address App.config gives the login dialog), runs the program, and ends the
# stand-in when the program ends. Extra arguments go to the stand-in (e.g. --tenantList404).
set -euo pipefail
cd "$(dirname "$0")/.."
app=RemoteAccess/bin/Debug/net48/RemoteAccess.exe
platform=stubs/Platform/bin/Debug/net48/Platform.exe
if [ ! -f "$app" ] || [ ! -f "$platform" ]; then
	dotnet build RemoteAccess.sln
fi
export MONO_IOMAP=all
mono "$platform" --port 8080 "$@" &
pid=$!
trap 'pkill -P $pid || true; kill $pid 2>/dev/null || true' EXIT
sleep 1
mono "$app"
