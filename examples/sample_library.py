#!/usr/bin/env python3
"""Puts the sample library where the program looks for it ($HOME/Music/iTunes), with an empty file
for each track on this machine (the E: archive track stays missing)."""
import os, re, urllib.parse

itunes = os.path.join(os.path.expanduser("~"), "Music", "iTunes")
media = os.path.join(itunes, "iTunes Media")
xml = open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "sample-library.xml")).read()
xml = xml.replace("file://localhost/C:/Users/user/Music/iTunes/iTunes%20Media/",
                  "file://localhost/" + urllib.parse.quote(media) + "/")
os.makedirs(itunes, exist_ok=True)
with open(os.path.join(itunes, "iTunes Music Library.xml"), "w") as f:
    f.write(xml)
for url in re.findall(r"<key>Location</key><string>file://localhost/([^<]*)", xml):
    path = urllib.parse.unquote(url.replace("&#38;", "&"))
    if path.startswith("/"):
        os.makedirs(os.path.dirname(path), exist_ok=True)
        open(path, "a").close()
print(os.path.join(itunes, "iTunes Music Library.xml"))
