#!/bin/bash
# Starts ObdeRix on the Android stand-in's text screen: type touches, one a line (see README).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/Android/Launcher -v q -nologo >&2
exec dotnet stubs/Android/Launcher/bin/Debug/net10.0/Launcher.dll
