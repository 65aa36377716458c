#!/usr/bin/env bash
# Starts the server stand-in on a loopback port, then the example with the HTTP proxy pointing at it.
set -euo pipefail
cd "$(dirname "$0")/.."
port=${PORT:-8080}
dotnet build -v q -nologo stubs/Server/Server.csproj >/dev/null
dotnet build -v q -nologo example/Example.csproj >/dev/null
dotnet stubs/Server/bin/Debug/net10.0/Server.dll "127.0.0.1:$port" &
trap 'kill $!' EXIT
until (echo >"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
http_proxy="http://127.0.0.1:$port" dotnet example/bin/Debug/net10.0/Example.dll
