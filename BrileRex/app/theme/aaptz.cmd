#!/bin/sh
# aaptz.cmd: the resources of the APK $1 with their values, as `aapt dump --values resources` prints
# them, into temp/$2/resoureces.txt (run in the theme folder; backslashes become slashes).
# Debian's aapt names the configs of a type ("config (default):", "config hdpi-v4:") where the aapt
# this program reads numbered them ("config 0", "config 1", ...): awk puts the numbers back.
apk=$(printf '%s' "$1" | tr '\\' '/')
mkdir -p "temp/$2"
aapt dump --values resources "$apk" |
    awk '/^ *type [0-9]+ /{n=0} /^ *config /{sub(/config /, "config " n++ " ")} {print}' > "temp/$2/resoureces.txt"
