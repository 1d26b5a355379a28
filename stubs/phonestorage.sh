#!/bin/sh
# Stand-in for the phone's storage that the theme import pulls from over USB (theme/adbz.cmd, the
# stand-in for `adb pull`, copies from the folder that $ADB_PHONE names). Makes FOLDER (default
# /tmp/phone) holding the phone's theme list /sdcard/podpang/th.lst and the theme APK it names,
# /data/app/com.brilerex.theme.blue-1.apk, built with Debian's aapt from two drawables, a color, a
# color file and two strings (its manifest and color file carry no android: attributes: that aapt
# has no android.jar to resolve them).
#     sh stubs/phonestorage.sh [FOLDER]      then start BrileRex with ADB_PHONE=FOLDER
set -e
phone=${1:-/tmp/phone}
img="$(cd "$(dirname "$0")/.." && pwd)/BrileRex/app/img/icon.png"
src=$(mktemp -d)
mkdir -p "$src/res/drawable" "$src/res/drawable-hdpi-v4" "$src/res/values" "$src/res/color" "$phone/sdcard/podpang" "$phone/data/app"
cp "$img" "$src/res/drawable/icon.png"
cp "$img" "$src/res/drawable-hdpi-v4/icon.png"
cp "$img" "$src/res/drawable-hdpi-v4/bg_main.png"
echo '<manifest package="com.brilerex.theme.blue"/>' > "$src/AndroidManifest.xml"
cat > "$src/res/values/strings.xml" <<'XML'
<resources>
    <string name="app_name">BrileRex 테마</string>
    <string name="theme_title">파란 하늘</string>
</resources>
XML
echo '<selector><item/></selector>' > "$src/res/color/text_color.xml"
echo '<resources><color name="title_color">#ff3c4a5c</color></resources>' > "$src/res/values/colors.xml"
aapt package -f -M "$src/AndroidManifest.xml" -S "$src/res" -F "$phone/data/app/com.brilerex.theme.blue-1.apk"
echo /data/app/com.brilerex.theme.blue-1.apk > "$phone/sdcard/podpang/th.lst"
rm -rf "$src"
