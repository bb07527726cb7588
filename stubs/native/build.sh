#!/bin/bash
# Builds the Linux stand-ins for the Windows DLLs the code P/Invokes into OUTDIR:
# libkernel32.so (INI profile calls) and libuser32.so (hot-key calls).
set -e
out="${1:?usage: build.sh OUTDIR}"
dir="$(cd "$(dirname "$0")" && pwd)"
mkdir -p "$out"
gcc -shared -fPIC -O2 -o "$out/libkernel32.so" "$dir/kernel32.c"
gcc -shared -fPIC -O2 -o "$out/libuser32.so" "$dir/user32.c"
