#!/bin/bash
# Builds everything and runs all tests: starts the local Firebird stand-in (stubs/firebird),
# runs the xunit tests under Xvfb and Mono, and stops Firebird again if it started it, and the
# Classic Firebird that a test starts.
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build FBScanner.sln || exit 1
pgrep -x firebird >/dev/null; was_running=$?
bash stubs/firebird/start >/dev/null || exit 1
xvfb-run -a dotnet test FBScanner.sln --no-build
rc=$?
[ $was_running -eq 0 ] || bash stubs/firebird/stop
FB_STATE=/tmp/fbscanner-fb-classic bash stubs/firebird/stop
exit $rc
