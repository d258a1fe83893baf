#!/bin/sh
# Builds and starts the SAP stand-in and the dialogs on it (under Xvfb when no DISPLAY is set);
# prints the chosen table name. Usage: CDataDemos/start.sh [PORT]
set -e
cd "$(dirname "$0")/.."
PORT=${1:-8321}
dotnet build -v q -nologo stubs/SapStandIn >/dev/null
dotnet build -v q -nologo CDataDemos/Demos.csproj >/dev/null
LOG=$(mktemp)
mono stubs/SapStandIn/bin/Debug/net48/SapStandIn.exe "$PORT" >"$LOG" &
STANDIN=$!
trap 'kill $STANDIN; rm -f "$LOG"' EXIT
until grep -q ready "$LOG"; do kill -0 $STANDIN; sleep 0.2; done
CS="RFCUrl=http://127.0.0.1:$PORT/sap/bc/soap/rfc;User=TESTER;Password=secret;ConnectionType=Soap"
if [ -n "$DISPLAY" ]; then
	mono CDataDemos/bin/Debug/net48/Demos.exe "$CS"
else
	xvfb-run -a mono CDataDemos/bin/Debug/net48/Demos.exe "$CS"
fi
