#!/usr/bin/env bash
# Installs what is missing, builds the native stand-ins and every part into bin/ (the resource
# folder), then runs the tests under Mono. Ends with the line "N passed, N failed".
set -e
cd "$(dirname "$0")"
pkgs="mono-complete libgdiplus xvfb libfreeimage3 libleptonica-dev tesseract-ocr tesseract-ocr-eng poppler-utils imagemagick gcc mono-fastcgi-server4 nginx-light"
missing=$(for p in $pkgs; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
mkdir -p bin
shopt -s nullglob
for s in stubs/*/build.sh; do bash "$s" "$PWD/bin"; done
dotnet build Welsavex.sln -nologo -v q
export MONO_IOMAP=all MONO_MANAGED_WATCHER=disabled
set +e
mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net481/xunit.console.exe bin/Welsavex.Tests.dll -noshadow -parallel none | tee bin/test.log
rc=${PIPESTATUS[0]}
set -e
summary=$(grep -E "Total: [0-9]+" bin/test.log | tail -1)
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
exit $rc
