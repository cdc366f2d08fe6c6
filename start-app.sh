#!/bin/bash
# Starts the app under Mono with the stand-ins of stubs/: builds it if needed, installs
# stubs/osascript at /usr/bin/osascript where none is there.
# The app reads typed lines on standard input (see README). "--install" only installs the stand-ins.
set -e
cd "$(dirname "$0")"
if [ ! -e /usr/bin/osascript ]; then
	cp stubs/osascript /usr/bin/osascript 2>/dev/null || sudo cp stubs/osascript /usr/bin/osascript
fi
[ "$1" = "--install" ] && exit 0
exe=ZuluintegrationCenterMac/bin/Debug/net48/ZuluintegrationCenterMac.exe
if [ ! -f "$exe" ] || [ -n "$(find IntegrationServer Common ZuluStorage Configuration PBXCommunicator ZuluintegrationCenterMac stubs -newer "$exe" \( -name '*.cs' -o -name '*.csproj' -o -name '*.xib' \) -not -path '*/obj/*' | head -1)" ]; then
	dotnet build ZuluintegrationCenterMac/ZuluintegrationCenterMac.csproj >&2
fi
exec mono "$exe" "$@"
