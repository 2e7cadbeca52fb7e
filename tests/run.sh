#!/usr/bin/env bash
# Builds the program and runs the tests under Mono: a display (Xvfb) when there is none, the SFTP
# stand-in, and Mono's registry in a scratch folder.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
scratch=$(mktemp -d)
trap 'kill $xvfb 2>/dev/null || true; rm -rf "$scratch"' EXIT
xvfb=
if [ -z "${DISPLAY:-}" ]; then
    Xvfb :99 -screen 0 1024x768x24 >/dev/null 2>&1 &
    xvfb=$!
    export DISPLAY=:99
fi
bash "$root/stubs/sftp-server.sh"
export MONO_REGISTRY_PATH="$scratch/registry"
dotnet build "$root/tests/InstaladorBrabetraNovo.Tests.csproj"
# Mono keeps the user's registry (HKCU) under $HOME/.mono: the tests get a scratch home too.
home=${HOME:-/root}
cd "$scratch"
HOME="$scratch" DOTNET_CLI_HOME="$home" timeout 1200 dotnet test --no-build "$root/tests/InstaladorBrabetraNovo.Tests.csproj"
