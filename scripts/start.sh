#!/usr/bin/env bash
# Starts MariaDB, the stand-ins for the outside services (state in .state/), then the program on
# http://127.0.0.1:5080 with the environment that sends its https calls to the stand-ins.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/db.sh
dotnet build Briletro.sln
dotnet stubs/StandIns/bin/Debug/net10.0/StandIns.dll "$PWD/.state" &
trap 'kill $! 2>/dev/null' EXIT
export HTTPS_PROXY=http://127.0.0.1:18080 NO_PROXY=localhost,127.0.0.1 SSL_CERT_FILE="$PWD/stubs/StandIns/standins.crt"
cd Briletro.Api && dotnet bin/Debug/net10.0/Briletro.Api.dll --urls http://127.0.0.1:5080
