#!/bin/sh
# uapk.cmd: unpacks the APK $1 into temp/$2 (run in the theme folder). Backslashes become slashes.
apk=$(printf '%s' "$1" | tr '\\' '/')
mkdir -p "temp/$2"
unzip -o -q "$apk" -d "temp/$2"
