#!/bin/sh
# Sets up the stand-ins for the receipt printer and the Windows spooler (run as root, safe
# to run twice): installs the CUPS backend ticketera, starts cupsd, creates the queues
# Ticketera (the default) and Cocina, whose jobs land in $TICKETS (default /var/tmp/tickets),
# and builds stubs/winspool/libwinspool.Drv.so, to be loaded with LD_LIBRARY_PATH.
set -e
aqui=$(cd "$(dirname "$0")" && pwd)
TICKETS=${TICKETS:-/var/tmp/tickets}
install -m 0700 "$aqui/ticketera" /usr/lib/cups/backend/ticketera
pgrep -x cupsd >/dev/null || cupsd
until lpstat -r | grep -q "is running"; do sleep 0.2; done
lpadmin -p Ticketera -E -v "ticketera:$TICKETS"
lpadmin -p Cocina -E -v "ticketera:$TICKETS"
lpadmin -d Ticketera
gcc -shared -fPIC -o "$aqui/winspool/libwinspool.Drv.so" "$aqui/winspool/winspool.c" -lcups
