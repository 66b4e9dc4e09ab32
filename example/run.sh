#!/usr/bin/env bash
# Starts the example: builds it, makes a socat pty pair, serves the device end with the WMR device stand-in and the
# example's data file, runs the example on the host end, then stops what it started.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
dotnet build "$here/Example.csproj" -nologo -v quiet -clp:NoSummary
dir="$(mktemp -d)"
socat pty,raw,echo=0,link="$dir/wmr-host" pty,raw,echo=0,link="$dir/wmr-device" &
socat_pid=$!
device_pid=""
trap 'kill $device_pid $socat_pid 2>/dev/null || true; rm -rf "$dir"' EXIT
for _ in $(seq 50); do [ -e "$dir/wmr-host" ] && [ -e "$dir/wmr-device" ] && break; sleep 0.1; done
mono "$here/../stubs/bin/Debug/net48/WmrStandIns.exe" "$dir/wmr-device" "$here/wmr-data.csv" &
device_pid=$!
sleep 1
mono "$here/bin/Debug/net48/Example.exe" "$dir/wmr-host"
