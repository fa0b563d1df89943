#!/usr/bin/env bash
# Builds and runs all tests under Xvfb, as the program runs (see README).
set -e
root=$(cd "$(dirname "$0")" && pwd)
gcc -shared -fPIC -o "$root/stubs/ptyshim.so" "$root/stubs/ptyshim.c" -ldl
export LANG=ru_RU.UTF-8 MONO_IOMAP=all DOTNET_CLI_UI_LANGUAGE=en
export XDG_DATA_HOME=$(mktemp -d) LD_PRELOAD="$root/stubs/ptyshim.so"
xvfb-run -a dotnet test "$root/tests/KKT.Tests.csproj"
