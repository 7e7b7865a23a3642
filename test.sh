#!/usr/bin/env bash
# Builds the game, its content and its tests, and runs the tests: on a virtual display (Xvfb),
# with OpenAL Soft's null output as the sound device. Installs what a clean machine lacks.
set -euo pipefail
cd "$(dirname "$0")"
missing=""
for package in xvfb xauth ffmpeg fonts-dejavu-core; do
    dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi
# The content builder looks these names up on PATH to convert audio.
mkdir -p /usr/local/bin
ln -sf "$(command -v ffmpeg)" /usr/local/bin/mgcb-ffmpeg
ln -sf "$(command -v ffprobe)" /usr/local/bin/mgcb-ffprobe
# Each test disposes a Game, which closes the X display; Mesa's software renderer can hang
# joining its worker threads there, so it renders on the calling thread (LP_NUM_THREADS=0).
LP_NUM_THREADS=0 ALSOFT_DRIVERS=null xvfb-run -a dotnet test tests/C_villian.Tests
