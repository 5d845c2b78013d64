#!/bin/sh
# Builds the Windows stand-in, libwinstub.so, to the path given (default: beside this script).
# Mono reaches it through the <dllmap> entries in 001_YiddishDesktop/App.config.
out=$(realpath -m "${1:-$(dirname "$0")/libwinstub.so}")
cd "$(dirname "$0")" && exec gcc -shared -fPIC -O2 -Wall -o "$out" user32.c kernel32.c winmm.c -lpthread -ldl
