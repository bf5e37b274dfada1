#!/usr/bin/env bash
# Builds both programs and the stand-ins into build/, then runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build ZalneNo.slnx -nologo -v quiet
for stub in crack powrprof win32; do
	gcc -shared -fPIC -Wall -O2 -o "build/lib$stub.so" "stubs/$stub.c"
done
if [ "${1:-}" = "test" ]; then
	status=0
	xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe build/ZalneNo.Tests.dll -noshadow | tee build/test-output.txt || status=$?
	sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' build/test-output.txt |
		awk '{ printf "%d passed, %d failed, %d skipped\n", $1 - $2 - $3 - $4, $2 + $3, $4 }'
	exit $status
fi
