#!/usr/bin/env bash
# Makes a working data root at DEST from stubs/sample-root (the data the packages' own set-up would make).
# DEST is copied only when it does not exist yet, so a root in use keeps its state (locks, backups, batch
# users); the launcher stand-in is rebuilt when Launcher.cs is newer and its copies
# DEST/programs/{PFX}plnch.Exe (one per package in Programs/MANPACKS.SMT) are always refreshed.
set -euo pipefail
dest=${1:?usage: make-sample.sh DEST}
here=$(cd "$(dirname "$0")" && pwd)
exe=$here/launcher/bin/Debug/net48/launcher.exe
[ "$exe" -nt "$here/launcher/Launcher.cs" ] || dotnet build "$here/launcher" -nologo -v q >&2
[ -e "$dest" ] || cp -r "$here/sample-root" "$dest"
mkdir -p "$dest/programs"
for pfx in $(fold -w 35 "$dest/Programs/MANPACKS.SMT" | cut -c1-3); do
  cp "$exe" "$dest/programs/${pfx}plnch.Exe"
done
