#!/usr/bin/env bash
# Starts the game server stand-in and a Player on it; the server stops when this Player quits.
# Arguments go to the Player (--local-debug, --test-server; --port N for both).
set -u
cd "$(dirname "$0")"
port=15245
args=("$@")
for ((i = 0; i < ${#args[@]}; i++)); do
    [ "${args[i]}" = "--port" ] && port=${args[i+1]}
done

dotnet build PokerApp.sln -v quiet -nologo >&2 || exit 1
dotnet run --no-build --project stubs/PokerServer -- --port "$port" >server.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
dotnet run --no-build --project Player -- --port "$port" "$@"
