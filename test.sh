#!/usr/bin/env bash
# Installs what is missing, sets up the database stand-in, builds and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
./setup.sh
export MONO_IOMAP=all
dotnet test tests
