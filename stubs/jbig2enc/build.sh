#!/usr/bin/env bash
# Builds jbig2enc.exe, the plain stand-in for the JBIG2 encoder (a native program that always
# fails), into the resource folder given as $1.
set -e
here=$(cd "$(dirname "$0")" && pwd)
gcc -O2 -o "$1/jbig2enc.exe" "$here/jbig2enc.c"
