#!/bin/sh
# zt.cmd: zips the project folder $3 into $2.zip ($1, the folder of the zip tool on Windows, is not
# needed here: zip is on the PATH). Backslashes in the paths become slashes.
out=$(printf '%s' "$2" | tr '\\' '/')
src=$(printf '%s' "$3" | tr '\\' '/')
mkdir -p "$(dirname "$out")"
cd "$src" && zip -q -r "$out.zip" .
