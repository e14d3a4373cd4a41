#!/usr/bin/env bash
# Builds the program, the stand-ins and the tests, and runs the tests under Xvfb. Each test that
# needs the PDV web API starts its own stand-in (stubs/PdvWebApi) on a free loopback port.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
# The tests keep their stored session in a folder of their own, not in the user's.
export XDG_DATA_HOME=$(mktemp -d)
trap 'rm -rf "$XDG_DATA_HOME"' EXIT

dotnet build stubs/PdvWebApi -v q -nologo
# -noreset: the test host connects to the display twice, and Xvfb must not reset between the two.
xvfb-run -a -s "-screen 0 1400x900x24 -noreset" dotnet test tests/BelteLor.Tests
