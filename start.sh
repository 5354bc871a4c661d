#!/bin/bash
# Starts the exchange stand-in and ObdeRix on the Android stand-in's text screen, with http_proxy
# pointing the app at the stand-in; type touches one a line (see README). The stand-in stops when
# the app quits.
set -euo pipefail
cd "$(dirname "$0")"
port="${EXCHANGE_PORT:-5080}"
dotnet build stubs/Android/Launcher -v q -nologo -clp:ErrorsOnly >&2
dotnet build stubs/ExchangeServer -v q -nologo -clp:ErrorsOnly >&2
dotnet stubs/ExchangeServer/bin/Debug/net10.0/ExchangeServer.dll "$port" >&2 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
http_proxy="http://127.0.0.1:$port" dotnet stubs/Android/Launcher/bin/Debug/net10.0/Launcher.dll
