#!/usr/bin/env bash
# Builds if needed and runs the plug-in in the Remote Desktop client stand-in (stubs/RdpClient):
#   bash start.sh SERVERNAME < lines of SetPersonal fields
# under the user's display, or under xvfb-run where there is none.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/RdpClient -nologo -v q >&2
run=(env "ProgramFiles=$PWD/stubs/ProgramFiles" "ProgramFiles(x86)=$PWD/stubs/ProgramFiles"
     mono stubs/RdpClient/bin/Debug/net48/RdpClient.exe "$@")
[ -n "${DISPLAY:-}" ] || run=(xvfb-run -a "${run[@]}")
[ -e /dev/snd ] || export ALSA_CONFIG_PATH=$PWD/stubs/alsa-null.conf
export MONO_IOMAP=all
exec "${run[@]}"
