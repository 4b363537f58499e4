#!/usr/bin/env bash
# Builds libcuneiform.so, the stand-in for the Cuneiform engine (puma.dll) that
# Welsavex.Ocr.OcrEngine.dll.config maps with a Mono dllmap entry. It runs Debian's tesseract.
set -e
here=$(cd "$(dirname "$0")" && pwd)
gcc -shared -fPIC -O2 -Wall -o "$1/libcuneiform.so" "$here"/*.c
