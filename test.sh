#!/bin/bash
# Builds everything and runs all the tests under Mono; the last line gives the totals.
set -o pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build ProofsAndAlgorithms.slnx -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
cd "${BuildRoot:-tests}/bin/${BuildRoot:+Tests/}Debug/net48"
mono xunit.console.exe Tests.dll -nologo -noshadow -parallel none "$@" | tee /tmp/xunit.$$.log
rc=$?
total=$(grep -oP 'Total: \K[0-9]+' /tmp/xunit.$$.log | tail -1)
failed=$(( $(grep -oP 'Failed: \K[0-9]+' /tmp/xunit.$$.log | tail -1) + $(grep -oP 'Errors: \K[0-9]+' /tmp/xunit.$$.log | tail -1) ))
skipped=$(grep -oP 'Skipped: \K[0-9]+' /tmp/xunit.$$.log | tail -1)
rm -f /tmp/xunit.$$.log
[ -z "$total" ] && { echo "0 passed, 1 failed"; exit 1; }
echo "$((total - failed - skipped)) passed, $failed failed"
[ $rc -eq 0 ] && [ $failed -eq 0 ]
