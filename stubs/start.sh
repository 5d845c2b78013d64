#!/usr/bin/env bash
# Starts Yiddish Desktop here, with the stand-ins for what is outside it: the server stand-in
# (stubs/server) on https://127.0.0.1:8443, and the Windows stand-in (stubs/win) with its
# keyboard file, microphone WAV and typed-text file in $YD_RUN (default /tmp/yiddish-desktop).
# Then the program runs under Mono, under Xvfb when there is no display. Arguments go to the program.
set -euo pipefail
cd "$(dirname "$0")/.."
port="${YD_PORT:-8443}"
run="${YD_RUN:-/tmp/yiddish-desktop}"
mkdir -p "$run"

stubs/server/run.sh "$port"
# YD_TEST_PASSWORD makes it a test build with that password (Test tools in the tray); the stand-in
# serves that password's folder of test builds.
dotnet build -nologo -v q -clp:ErrorsOnly 001_YiddishDesktop/YiddishDesktop.csproj \
  -p:SplitBase="https://127.0.0.1:$port/" -p:FeedBase="https://127.0.0.1:$port/desktop/updates/" \
  -p:DownloadPage="https://127.0.0.1:$port/desktop/" -p:V7bPassword="${YD_TEST_PASSWORD:-}"

# The microphone hears this WAV: given as YD_MIC_WAV, or three spoken-like bursts made here.
if [ -z "${YD_MIC_WAV:-}" ]; then
  export YD_MIC_WAV="$run/mic.wav"
  python3 - "$YD_MIC_WAV" <<'PY'
import math, struct, sys, wave
rate, out = 16000, []
for burst in range(3):
    out += [0] * (rate // 2)
    n = int(rate * (0.4 + 0.2 * burst))
    out += [int(6000 * math.sin(math.pi * i / n) * math.sin(2 * math.pi * (180 + 40 * burst) * i / rate)) for i in range(n)]
out += [0] * rate
with wave.open(sys.argv[1], "wb") as w:
    w.setnchannels(1); w.setsampwidth(2); w.setframerate(rate)
    w.writeframes(struct.pack("<%dh" % len(out), *out))
PY
fi
export YD_MIC_DEVICES="${YD_MIC_DEVICES:-Stand-in microphone}"
# No sound card here: Windows' sounds play into ALSA's null device (stubs/alsa.conf).
export ALSA_CONFIG_PATH="${ALSA_CONFIG_PATH:-$PWD/stubs/alsa.conf}"
export YD_KEYS="$run/keys" YD_TYPED="$run/typed.txt" YD_HOTKEYS="$run/hotkeys"
: >"$YD_KEYS"
echo "keyboard: write lines like 'down 0x5B' / 'up 0x5B' to $YD_KEYS; typed text: $YD_TYPED"

cd 001_YiddishDesktop/bin/Debug/net48
if [ -n "${DISPLAY:-}" ]; then exec mono YiddishDesktop.exe "$@"; fi
exec xvfb-run -a mono YiddishDesktop.exe "$@"
