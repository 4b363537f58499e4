#!/usr/bin/env bash
# Builds libwinapi.so, the plain stand-in for the Windows libraries (kernel32, user32, gdi32,
# Wer.dll, faultrep.dll) that the assemblies' .config files map with Mono dllmap entries.
set -e
here=$(cd "$(dirname "$0")" && pwd)
gcc -shared -fPIC -O2 -o "$1/libwinapi.so" "$here"/*.c
