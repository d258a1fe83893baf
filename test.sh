#!/usr/bin/env bash
# Builds everything and runs all the tests under Mono (and Xvfb, for the dialogs); the stand-in of SAP's
# NetWeaver RFC library (stubs/sapnwrfc) is built with gcc and found through LD_LIBRARY_PATH.
set -euo pipefail
cd "$(dirname "$0")"
make -C stubs/sapnwrfc
export LD_LIBRARY_PATH="$PWD/stubs/sapnwrfc${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
dotnet build tests/App.Tests -c Release
dotnet build examples/SqlQuery -c Release
runner="$(dotnet nuget locals global-packages --list | sed 's/^[^:]*: *//')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a mono "$runner" tests/App.Tests/bin/Release/net48/App.Tests.dll -parallel none -noappdomain
