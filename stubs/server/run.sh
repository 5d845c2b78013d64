#!/usr/bin/env bash
# Starts the stand-in for the maker's servers (see Program.cs) in the background on
# https://127.0.0.1:PORT (first argument, default 8443), after building it and making Mono trust
# its certificate (cert.sh), and waits until it answers. YD_FEED_DIR (the feed folder, default
# feed/), YD_SMS_FILE (where sign-in codes go), YD_TEST_PASSWORD and YD_TESTER_DIR (a test build's
# password and the folder of test builds it downloads from, default tester/) are passed on. Its
# process id is in run/PORT.pid, its log in run/PORT.log.
set -euo pipefail
cd "$(dirname "$0")"
port="${1:-8443}"
./cert.sh
mkdir -p run
dotnet build -c Release -nologo -v q StandInServer.csproj >run/build.log || { cat run/build.log >&2; exit 1; }
Kestrel__Certificates__Default__Path=cert/server.crt Kestrel__Certificates__Default__KeyPath=cert/server.key \
  nohup dotnet bin/Release/net10.0/StandInServer.dll --urls "https://127.0.0.1:$port" >"run/$port.log" 2>&1 &
echo $! >"run/$port.pid"
for _ in $(seq 1 100); do
  kill -0 "$(cat "run/$port.pid")" 2>/dev/null || break
  if curl -sf --cacert cert/server.crt "https://127.0.0.1:$port/v1/split/features" >/dev/null; then
    echo "stand-in server on https://127.0.0.1:$port (pid $(cat "run/$port.pid"))"; exit 0
  fi
  sleep 0.2
done
echo "stand-in server did not start; see stubs/server/run/$port.log" >&2
exit 1
