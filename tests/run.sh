#!/bin/bash
# Builds everything and runs the tests under Mono and Xvfb; ends with "N passed, N failed".
set -e
cd "$(dirname "$0")/.."
dotnet build iTunesAlbumBrowser.slnx -nologo -v q
export MONO_IOMAP=all
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
status=0
xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow -xml tests/bin/results.xml || status=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse("tests/bin/results.xml").getroot().find("assembly")
print(a.get("passed"), "passed,", int(a.get("failed")) + int(a.get("errors", "0")), "failed")
PY
exit $status
