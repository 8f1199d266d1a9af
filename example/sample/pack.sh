#!/usr/bin/env bash
# Packs the sample content: content/main.zip and content/chapters.zip (the app's streaming assets) from main/ and
# chapters/ (main.zip served too, for the update check), and each folder under server-chapters/ into the server stand-in's chapter archives.
set -euo pipefail
cd "$(dirname "$0")"
rm -rf content && mkdir -p content server/zenrivia/kids/1.0/chapters
(cd main && zip -qr ../content/main.zip .)
(cd chapters && zip -qr ../content/chapters.zip .)
cp -r Bundles content/
cp content/main.zip server/zenrivia/kids/1.0/main.zip
for dir in server-chapters/*/; do
	[ -d "$dir" ] || continue
	alias=$(basename "$dir")
	rm -f "server/zenrivia/kids/1.0/chapters/$alias.zip"
	(cd "$dir" && zip -qr "../../server/zenrivia/kids/1.0/chapters/$alias.zip" .)
done
# season5 is listed as bought, but its archive on the server is broken
printf 'not a zip archive\n' > server/zenrivia/kids/1.0/chapters/season5.zip
