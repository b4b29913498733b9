#!/usr/bin/env bash
# The README's test command: installs what is missing, builds, starts the services, runs the tests.
set -euo pipefail
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
cd "$ROOT"
bash scripts/install.sh
dotnet build BackEnd.slnx
bash scripts/services.sh start
trap 'bash scripts/services.sh stop' EXIT
export MONO_IOMAP=all
dotnet test tests/BackEnd.Tests/BackEnd.Tests.csproj --no-build
