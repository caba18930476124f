#!/usr/bin/env bash
# Installs what is missing, builds the plug-in, the client stand-in and the tests, and runs the
# tests under Mono and Xvfb. Exits non-zero when a step or a test fails.
set -euo pipefail
cd "$(dirname "$0")"

missing=""
for package in mono-complete xvfb; do
    dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi

dotnet build stubs/RdpClient -nologo -v q
dotnet build tests -nologo -v q
bash ftps-server.sh
runner=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe

# A home of its own for the run: the registry that Position() writes and the Desktop.
export HOME=$(mktemp -d)
mkdir -p "$HOME/Desktop"
export MONO_IOMAP=all ALSA_CONFIG_PATH=$PWD/stubs/alsa-null.conf
xvfb-run -a env "ProgramFiles=$PWD/stubs/ProgramFiles" "ProgramFiles(x86)=$PWD/stubs/ProgramFiles" \
    mono "$runner" tests/bin/Debug/net48/FTPDrop.Tests.dll
