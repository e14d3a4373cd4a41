#!/usr/bin/env bash
# Starts the PDV web API stand-in on 127.0.0.1:5080 (default seed, or SEED=path.json), then the
# program from its output folder under Mono; the program's arguments are passed on
# (e.g. ./start.sh /meal:COMIDA /sendorders /minimized).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all

dotnet build stubs/PdvWebApi -v q -nologo
dotnet build src -v q -nologo
dotnet stubs/PdvWebApi/bin/Debug/net10.0/PdvWebApi.dll --urls http://127.0.0.1:5080 \
    --sessions "${TMPDIR:-/tmp}/pdvwebapi.sessions" ${SEED:-} > /tmp/pdvwebapi.log 2>&1 &
stub=$!
trap 'kill $stub 2>/dev/null || true' EXIT
for _ in $(seq 1 60); do
    curl -s -o /dev/null http://127.0.0.1:5080/api/v1/plus && break
    sleep 0.5
done

cd src/bin/Debug/net48
mono BelteLor.exe "$@"
