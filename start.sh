#!/usr/bin/env bash
# Builds UpdaterTool and the installer stand-in, starts the update server's stand-in on
# 127.0.0.1:8765 and runs UpdaterTool against it. Arguments go to UpdaterTool.
set -e
cd "$(dirname "$0")"
mkdir -p stubs/bin
mcs -out:stubs/bin/Setup.exe stubs/Setup.cs
dotnet build src/UpdaterTool.csproj -nologo -v q
out=src/bin/Debug/net48
sed -i 's#https://www.updates-service.example/#http://127.0.0.1:8765/#' $out/UpdaterTool.exe.config
python3 stubs/server.py --port 8765 &
trap "kill $!" EXIT
PATH="$PWD/stubs:$PATH" mono $out/UpdaterTool.exe "$@"
