#!/usr/bin/env bash
# Builds everything (restore without the stand-ins' proxy), then runs the tests on MariaDB with the
# environment that sends the outside services' https calls to the stand-ins.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/db.sh
dotnet build Briletro.sln
export HTTPS_PROXY=http://127.0.0.1:18080 NO_PROXY=localhost,127.0.0.1 SSL_CERT_FILE="$PWD/stubs/StandIns/standins.crt"
dotnet test tests/Briletro.Tests --no-build
