#!/usr/bin/env bash
# Starts the stand-ins of Pub/Sub (pubsub.js) and of the OKX private WebSocket (okx.js), then
# packer P1 of server S1 in stubs/demo. Ctrl-C stops the packer, then the stand-ins.
cd "$(dirname "$0")"
[ -d node_modules ] || npm ci
export PUBSUB_EMULATOR_HOST=127.0.0.1:8085
setsid node pubsub.js & setsid node okx.js &
trap 'kill $(jobs -p)' EXIT
until (: </dev/tcp/127.0.0.1/8085 && : </dev/tcp/127.0.0.1/8443) 2>/dev/null; do sleep 0.2; done
cd demo && dotnet run --project ../../src -- P1 S1
