#!/usr/bin/env bash
# Builds everything into install/ and runs the tests under Mono and Xvfb.
set -eu
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build JalvoRio.slnx -nologo -v quiet
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
set +e
xvfb-run -a mono "$runner" tests/JalvoRio.Tests/bin/JalvoRio.Tests.dll -noshadow -parallel none -xml tests/results.xml
rc=$?
set -e
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse("tests/results.xml").getroot().find("assembly")
print(f"{a.get('passed')} passed, {int(a.get('failed')) + int(a.get('errors'))} failed")
PY
exit $rc
