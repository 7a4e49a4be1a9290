#!/usr/bin/env bash
# Stands in for the printer a Windows desk has: Debian's real CUPS with one queue, calteto-null, that
# prints to /dev/null (CUPS allows that file device without FileDevice Yes), made the default; Mono
# lists printers through CUPS. Starts cupsd when it is not running; needs root (or sudo) then.
set -euo pipefail
lpstat -v calteto-null >/dev/null 2>&1 && exit 0
sudo=""; [ "$(id -u)" = 0 ] || sudo=sudo
running() { lpstat -r 2>/dev/null | grep -q '^scheduler is running'; }
running || $sudo cupsd
for i in $(seq 20); do running && break; sleep 0.5; done
$sudo lpadmin -p calteto-null -E -v file:///dev/null
$sudo lpadmin -d calteto-null
