#!/usr/bin/env bash
# Builds both programs and the stand-ins into build/, then runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build ZalneNo.slnx -nologo -v quiet
for stub in crack powrprof win32; do
	gcc -shared -fPIC -Wall -O2 -o "build/lib$stub.so" "stubs/$stub.c"
done
if [ "${1:-}" = "test" ]; then
	xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe build/ZalneNo.Tests.dll -noshadow
fi
