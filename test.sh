#!/usr/bin/env bash
# Builds everything, starts the PDV web API stand-in on 127.0.0.1:5080 with its default seed,
# runs the tests under Xvfb, and stops the stand-in.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all PDV_URL=http://127.0.0.1:5080

dotnet build stubs/PdvWebApi -v q -nologo
dotnet stubs/PdvWebApi/bin/Debug/net10.0/PdvWebApi.dll --urls "$PDV_URL" > /tmp/pdvwebapi-test.log 2>&1 &
stub=$!
trap 'kill $stub 2>/dev/null || true' EXIT
for _ in $(seq 1 60); do
    curl -s -o /dev/null "$PDV_URL/api/v1/plus" && break
    sleep 0.5
done

xvfb-run -a dotnet test tests/BelteLor.Tests
