#!/usr/bin/env bash
# Builds UpdaterTool, its tests and the installer stand-in, then runs the tests under Mono
# in fresh folders for the storage, Mono's registry and temporary files. The tests start the
# update server's stand-in themselves. Needs a display: run under xvfb-run -a where none is set.
set -e
cd "$(dirname "$0")/.."
mkdir -p stubs/bin
mcs -out:stubs/bin/Setup.exe stubs/Setup.cs
dotnet build tests/UpdaterTool.Tests/UpdaterTool.Tests.csproj -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472"
out=tests/UpdaterTool.Tests/bin/Debug/net48
# In a second AppDomain, Mono's System.Web takes over the configuration once it encodes a URL,
# and the ServerPath setting is lost. So the tests run in the runner's own domain, with the
# tests' settings as the runner's configuration.
cp -n "$runner"/xunit.console.exe "$runner"/*.dll "$out"/
cp "$out"/UpdaterTool.Tests.dll.config "$out"/xunit.console.exe.config
run=$(mktemp -d)
mkdir -p "$run/home" "$run/tmp"
HOME="$run/home" XDG_CONFIG_HOME="$run/config" MONO_REGISTRY_PATH="$run/registry" TMPDIR="$run/tmp" \
XDG_OPEN_LOG="$run/opened.log" PATH="$PWD/stubs:$PATH" \
mono "$out"/xunit.console.exe "$out"/UpdaterTool.Tests.dll -noappdomain "$@"
