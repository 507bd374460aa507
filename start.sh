#!/bin/bash
# Builds and starts the album browser with the stand-ins it needs (see README): the web shop and
# update page stand-in on 127.0.0.1:8799, reached as the HTTP proxy, and MONO_IOMAP so the program's
# backslash paths work. Without a display it runs under xvfb-run.
set -e
cd "$(dirname "$0")"
dotnet build iTunesAlbumBrowser.slnx -nologo -v q
export MONO_IOMAP=all http_proxy=http://127.0.0.1:8799
mono stubs/WebServices/bin/Debug/net48/WebServices.exe 8799 > stubs/WebServices/bin/web.log 2>&1 &
trap "kill $!" EXIT
cd iTunesAlbumBrowser/bin/Debug/net48
if [ -z "$DISPLAY" ]; then
    xvfb-run -a -s "-screen 0 1280x1024x24" mono iTunesAlbumBrowser.exe "$@"
else
    mono iTunesAlbumBrowser.exe "$@"
fi
