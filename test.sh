#!/usr/bin/env bash
# Builds the site and the tests, starts everything with start.sh, then runs the xunit tests under Mono.
set -e
ROOT=$(cd "$(dirname "$0")" && pwd)
export MONO_IOMAP=all
dotnet build "$ROOT/tests/quaveria.Tests.csproj" -v q -nologo
bash "$ROOT/start.sh"
RUNNER=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
cd "$ROOT/tests/bin"
set +e
mono "$RUNNER" quaveria.Tests.dll -parallel none -noshadow | tee "$ROOT/.run/tests.log"
rc=${PIPESTATUS[0]}
set -e
# One plain closing line: "N passed, N failed"
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$ROOT/.run/tests.log" | tail -1 |
    while read total errors failed skipped; do echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"; done
exit $rc
