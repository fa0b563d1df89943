#!/usr/bin/env bash
# Starts KKT with the VIKI print stand-in on a pseudo-terminal linked as COM3 (the default
# com_port setting) in the program's folder; the stand-in stops when the program ends.
set -e
root=$(cd "$(dirname "$0")" && pwd)
dotnet build "$root/src/KKT.csproj" -v q -nologo
dotnet build "$root/stubs/VikiPrinter/VikiPrinter.csproj" -v q -nologo
gcc -shared -fPIC -o "$root/stubs/ptyshim.so" "$root/stubs/ptyshim.c" -ldl

cd "$root/src/bin/Debug/net48"
export LANG=ru_RU.UTF-8 MONO_IOMAP=all
# The stand-in prints its paper tape on standard error, here the terminal.
socat pty,raw,echo=0,link=COM3 EXEC:"mono $root/stubs/VikiPrinter/bin/Debug/net48/VikiPrinter.exe" &
printer=$!
trap 'kill $printer 2>/dev/null' EXIT
while [ ! -e COM3 ]; do sleep 0.1; done

run=""
[ -z "$DISPLAY" ] && run="xvfb-run -a"
$run env LD_PRELOAD="$root/stubs/ptyshim.so" mono KKT.exe
