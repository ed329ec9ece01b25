#!/usr/bin/env bash
# Stand-in for an engraver plugged in on a serial port: socat makes a pseudo-terminal pair, one
# end linked as COM<n> in the working folder (what the program opens), the other end played by
# Engraver.exe. Usage (from the working folder):
#   stubs/engraver.sh COM3 MODEL VERSION [--bootloader] [--ignore-prefix] [--silent-after N] [--mcu ID]
# Lines on its input: "power" cycles the machine's power, "quit" ends it. Ending it removes the link.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
exe="$here/Engraver/bin/Debug/net48/Engraver.exe"
[ -f "$exe" ] || dotnet build "$here/Engraver/Engraver.csproj" -v q -nologo >&2
port="$1"
rm -f "$port" "$port.engraver"
socat "PTY,link=$port,raw,echo=0" "PTY,link=$port.engraver,raw,echo=0" &
socat_pid=$!
trap 'kill $socat_pid 2>/dev/null || true' EXIT INT TERM
for _ in $(seq 100); do [ -e "$port" ] && [ -e "$port.engraver" ] && break; sleep 0.05; done
mono "$exe" "$port.engraver" "${@:2}"
