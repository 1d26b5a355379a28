#!/bin/sh
# adbz.cmd: `adb pull <phone path> <local path>`, run in the theme folder, with adb's answer left in
# ./ret for the program to read. The phone is a device: this stand-in copies from the folder named by
# $ADB_PHONE, which stands in for the phone's storage (no such folder: no phone on the cable).
# Paths come with backslashes: they become slashes.
src=$(printf '%s' "$1" | tr '\\' '/')
des=$(printf '%s' "$2" | tr '\\' '/')
if [ -z "$ADB_PHONE" ] || [ ! -d "$ADB_PHONE" ]; then
    echo "error: device not found" > ret
elif [ ! -f "$ADB_PHONE$src" ]; then
    echo "remote object '$src' does not exist" > ret
else
    [ -d "$des" ] && des="$des/${src##*/}"
    mkdir -p "$(dirname "$des")"
    cp "$ADB_PHONE$src" "$des"
    echo "0 KB/s ($(wc -c < "$des") bytes in 0.000s)" > ret
fi
