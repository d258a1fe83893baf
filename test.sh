#!/usr/bin/env bash
# Builds everything and runs all the tests under Mono (and Xvfb, for the dialogs).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/App.Tests -c Release
dotnet build examples/SqlQuery -c Release
runner="$(dotnet nuget locals global-packages --list | sed 's/^[^:]*: *//')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a mono "$runner" tests/App.Tests/bin/Release/net48/App.Tests.dll -parallel none -noappdomain
