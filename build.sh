#!/usr/bin/env bash
# Builds the plug-in, the stand-ins in stubs/ and the tests (dotnet SDK, net48), then runs the
# tests under Mono with the xunit console runner.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build KeniaFiscalService.slnx -c Release -nologo -v quiet
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/KeniaFiscalService.Tests/bin/Release/net48/KeniaFiscalService.Tests.dll "$@"
