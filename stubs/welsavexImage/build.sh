#!/usr/bin/env bash
# Builds welsavexImage.exe, the stand-in for the maker's pre-processing program: a native program
# (the worker starts it by that name from the resource folder) on Debian's leptonica, holding the
# welsaveximage stand-in's code.
set -e
here=$(cd "$(dirname "$0")" && pwd)
gcc -O2 -o "$1/welsavexImage.exe" "$here/welsavexImage.c" "$here/../welsaveximage/welsaveximage.c" -lleptonica -lm
