#!/bin/bash
# Builds everything and runs the tests under Mono and Xvfb, each test class in a process of its own
# (the trial counts plays per process), with a home folder of their own; ends with "N passed, N failed".
set -e
cd "$(dirname "$0")/.."
dotnet build iTunesAlbumBrowser.slnx -nologo -v q
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
out=tests/bin/results
rm -rf "$out" && mkdir -p "$out"
export MONO_IOMAP=all HOME=$(mktemp -d)
status=0
for class in $(sed -n 's/^public class \([A-Za-z]*Tests\).*/\1/p' tests/*.cs); do
    timeout 900 xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow -class "$class" -xml "$out/$class.xml" || status=1
done
python3 - "$out" <<'PY'
import sys, glob, xml.etree.ElementTree as ET
passed = failed = 0
for f in glob.glob(sys.argv[1] + "/*.xml"):
    a = ET.parse(f).getroot().find("assembly")
    passed += int(a.get("passed")); failed += int(a.get("failed")) + int(a.get("errors", "0"))
print(passed, "passed,", failed, "failed")
PY
exit $status
