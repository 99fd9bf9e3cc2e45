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
# Mono's registry holds the Uninstall keys that a 64-bit Windows has (Mono keeps key names in lower case).
u=microsoft/windows/currentversion/uninstall machine=${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software
mkdir -p "$machine/$u" "$machine/wow6432node/$u" ~/.mono/registry/CurrentUser/software/$u
python3 stubs/server.py --port 8765 &
trap "kill $!" EXIT
PATH="$PWD/stubs:$PATH" mono $out/UpdaterTool.exe "$@"
