#!/usr/bin/env bash
# Installs what is missing, builds LogViewPro and its tests, and runs the tests under Mono in xvfb.
set -euo pipefail
cd "$(dirname "$0")"
missing=""
for package in mono-complete xvfb xauth; do
  dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
fi
dotnet build tests -c Release
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
MONO_IOMAP=all xvfb-run -a -s "-screen 0 1280x800x24" \
  mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Release/net48/LogViewPro.Tests.dll -noshadow
