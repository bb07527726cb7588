#!/usr/bin/env bash
# Builds every part into bin/ (tests into bin/tests/), with the native stand-ins beside them.
set -e
cd "$(dirname "$0")"
dotnet build Dorvitec.slnx -nologo -v q -clp:ErrorsOnly
bash stubs/native/build.sh bin
bash stubs/native/build.sh bin/tests
