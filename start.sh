#!/bin/bash
# Builds and starts the album browser with the stand-ins it needs (see README): MONO_IOMAP lets the
# program's backslash paths work; without a display it runs under xvfb-run.
set -e
cd "$(dirname "$0")"
dotnet build iTunesAlbumBrowser.slnx -nologo -v q
export MONO_IOMAP=all
cd 004_iTunesAlbumBrowser/bin/Debug/net48
if [ -z "$DISPLAY" ]; then
    exec xvfb-run -a -s "-screen 0 1280x1024x24" mono iTunesAlbumBrowser.exe "$@"
fi
exec mono iTunesAlbumBrowser.exe "$@"
