#!/usr/bin/env bash
# The player's start command: starts the services it talks to, then the host stand-in with the app.
set -euo pipefail
cd "$(dirname "$0")/.."
stubs/services.sh
export PLAYER_DB_URL=${PLAYER_DB_URL:-http://localhost:5080/}
exec dotnet run --project stubs/PlayerHost
