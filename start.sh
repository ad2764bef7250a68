#!/usr/bin/env bash
# Starts the program here under Mono, against the stand-ins in stubs/: the board on /dev/ttyUSB0 and the update server.
# Its arguments go to the board's stand-in, e.g. ./start.sh --firmware 2.1 --software 2 --baud 9600
cd "$(dirname "$0")"
dotnet build src -v q && gcc -shared -fPIC -o stubs/modemlines.so stubs/modemlines.c -ldl || exit 1
python3 stubs/board.py /dev/ttyUSB0 "$@" & board=$!
python3 -m http.server --bind 127.0.0.1 8321 --directory stubs/updates > /dev/null 2>&1 & server=$!
sleep 1
UPDATE_SERVER=http://127.0.0.1:8321/ TEMP=${TEMP:-/tmp} MONO_IOMAP=all LD_PRELOAD=$PWD/stubs/modemlines.so mono src/bin/Debug/net48/ArduinoUpdater.exe
kill $board $server
