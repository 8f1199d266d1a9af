#!/usr/bin/env bash
# Packs the sample content: content/main.zip and content/chapters.zip (the app's streaming assets) from main/ and
# chapters/, and each folder under server-chapters/ into the server stand-in's chapter archives.
set -euo pipefail
cd "$(dirname "$0")"
rm -rf content && mkdir -p content server/zenrivia/kids/1.0/chapters
(cd main && zip -qr ../content/main.zip .)
(cd chapters && zip -qr ../content/chapters.zip .)
for dir in server-chapters/*/; do
	[ -d "$dir" ] || continue
	alias=$(basename "$dir")
	rm -f "server/zenrivia/kids/1.0/chapters/$alias.zip"
	(cd "$dir" && zip -qr "../../server/zenrivia/kids/1.0/chapters/$alias.zip" .)
done
