#!/usr/bin/env bash
# Builds libpdf2image.so, the stand-in for the commercial pdf2image library (oak* calls) that
# Welsavex.PdfToImageOD.dll.config maps with a Mono dllmap entry. It runs Debian's pdftoppm.
set -e
here=$(cd "$(dirname "$0")" && pwd)
gcc -shared -fPIC -O2 -Wall -o "$1/libpdf2image.so" "$here"/*.c
