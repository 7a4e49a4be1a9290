#!/usr/bin/env bash
# Starts the program on the sample data root (stubs/sample-root, copied to $CALTETO_ROOT on first use),
# with the settings that point it at this machine. On $DISPLAY when set, else under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
root=${CALTETO_ROOT:-$HOME/calteto-sample}
dotnet build CaltetoEvviRio -nologo -v q
bash stubs/make-sample.sh "$root"
echo "Data root: $root"
bash stubs/cups-printer.sh || echo "No CUPS queue: the printer jobs need one (see README)" >&2
export userprofile=$HOME MONO_IOMAP=all
export USERDOMAIN=${USERDOMAIN:-LOCAL} COMPUTERNAME=${COMPUTERNAME:-$(hostname)} USERNAME=${USERNAME:-$(id -un)}
exe=CaltetoEvviRio/bin/Debug/net48/CaltetoEvviRio.exe
if [ -n "${DISPLAY:-}" ]; then exec mono "$exe"; else exec xvfb-run -a mono "$exe"; fi
