#!/bin/sh
# Stand-in update server: builds the stand-in game into www/, writes www/filelist.txt (path=md5=size)
# and serves www/ with npm's http-server on 127.0.0.1:8000, which also logs the launcher's reports.
set -e
cd "$(dirname "$0")/www"
mcs -out:game.exe ../Game.cs
find . -type f ! -name filelist.txt | sed 's|^\./||' | sort | while read -r f; do
    echo "$f=$(md5sum "$f" | cut -d' ' -f1)=$(stat -c %s "$f")"
done > ../filelist.tmp
mv ../filelist.tmp filelist.txt
exec npx --yes http-server@14.1.1 . -p 8000 -a 127.0.0.1 -c-1
