#!/bin/sh
# Stand-in for USB memory sticks: runs a command (usb.sh COMMAND ARGS...) in which each folder
# named in ATOM_USB_STICKS (colon-separated, absolute paths) is a removable, ready drive for
# Mono's DriveInfo. Each folder is bind-mounted onto itself inside a private mount namespace
# (unshare -m, so no mount is left behind) and usbstick.c is preloaded. Needs root.
here=$(cd "$(dirname "$0")" && pwd)
lib="$here/bin/libusbstick.so"
if [ ! -f "$lib" ] || [ "$here/usbstick.c" -nt "$lib" ]; then
    mkdir -p "$here/bin" && gcc -shared -fPIC -O2 -o "$lib" "$here/usbstick.c" -ldl || exit 1
fi
exec unshare -m sh -c '
    IFS=:
    for d in $ATOM_USB_STICKS; do mkdir -p "$d" && mount --bind "$d" "$d" || exit 1; done
    unset IFS
    lib=$1; shift
    LD_PRELOAD="$lib" exec "$@"' sh "$lib" "$@"
