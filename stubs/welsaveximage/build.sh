#!/usr/bin/env bash
# Builds libwelsaveximage.so, the stand-in for welsaveximage.dll on Debian's leptonica
# (libleptonica-dev); the assemblies' .config files map welsaveximage.dll to it with dllmap.
set -e
here=$(cd "$(dirname "$0")" && pwd)
gcc -shared -fPIC -O2 -o "$1/libwelsaveximage.so" "$here/welsaveximage.c" -lleptonica -lm
