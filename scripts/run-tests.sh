#!/usr/bin/env bash
# Builds the library and the tests and runs all the tests: it starts the PostgreSQL and MariaDB
# servers they need (scripts/servidores.sh) and stops them after, and runs under Xvfb for the
# MessageBox questions, with MONO_IOMAP=all for the DLL check's backslash paths.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/UtilesPasaje6A7AltaEmpresa.Tests
bash scripts/servidores.sh start
trap 'bash scripts/servidores.sh stop' EXIT
export MONO_IOMAP=all
timeout 1200 xvfb-run -a dotnet test tests/UtilesPasaje6A7AltaEmpresa.Tests --no-build
