#!/usr/bin/env python3
"""Stand-in for the update server. Writes appcast.xml, the app zip (a placeholder .msi) and the
firmware zip (a .bin that passes ZenvoVex's Firmware checks) into this folder, then serve it:
    python3 -m http.server --bind 127.0.0.1 8765 --directory stubs/updateserver
Usage: make.py [APP_VERSION] [FIRMWARE_VERSION] [--damaged]
FIRMWARE_VERSION has 12 digits, "14" first for fw1092; --damaged changes one byte of the image."""
import sys, zipfile, zlib, os

URL = "http://127.0.0.1:8765/"
args = [a for a in sys.argv[1:] if not a.startswith("--")]
app_version = args[0] if len(args) > 0 else "1.1.0"
fw_version = args[1] if len(args) > 1 else "140102030000"
here = os.path.dirname(os.path.abspath(__file__))


def checksum(data):
    # adds as Firmware.checkConfigTable does: a sum past 256 drops 256
    s = 0
    for b in data:
        s += b
        if s > 256:
            s -= 256
    return s


def firmware_image(version, code):
    header = bytearray(176)
    header[0:6] = b"CONFIG"
    header[128:136] = int(version.ljust(16, "0"), 16).to_bytes(8, "little")
    header[148:152] = len(code).to_bytes(4, "big")
    header[152:156] = zlib.crc32(code[:61440]).to_bytes(4, "big")
    if len(code) > 61440:
        header[168:172] = zlib.crc32(code[61440:]).to_bytes(4, "big")
    while checksum(header[0:127]) == 256:
        header[126] += 1
    header[127] = checksum(header[0:127])
    while checksum(header[128:174]) == 256:
        header[172] += 1
    header[175] = checksum(header[128:174])
    return bytes(header) + code


code = bytes((i * 31 + 7) & 0xFF for i in range(70000))
image = bytearray(firmware_image(fw_version, code))
if "--damaged" in sys.argv:
    image[1000] ^= 0xFF
app_zip, fw_zip = "GRaidConfigurator-%s.zip" % app_version, "fw1092-%s.zip" % fw_version
with zipfile.ZipFile(os.path.join(here, app_zip), "w") as z:
    z.writestr("GRaidConfigurator-%s.msi" % app_version, b"placeholder installer")
with zipfile.ZipFile(os.path.join(here, fw_zip), "w") as z:
    z.writestr("fw1092-%s.bin" % fw_version, bytes(image))
with open(os.path.join(here, "appcast.xml"), "w") as f:
    f.write("""<?xml version="1.0" encoding="utf-8"?>
<rss version="2.0" xmlns:sparkle="http://www.andymatuschak.org/xml-namespaces/sparkle">
  <channel>
    <title>G-RAID Configurator</title>
    <item>
      <title>Version %(app)s</title>
      <category>app</category>
      <sparkle:releaseNotesLink>%(url)sapp.html</sparkle:releaseNotesLink>
      <enclosure url="%(url)s%(app_zip)s" sparkle:version="%(app)s" type="application/octet-stream" />
    </item>
    <item>
      <title>Firmware %(fw)s</title>
      <category>fw1092</category>
      <sparkle:releaseNotesLink>%(url)sfw1092.html</sparkle:releaseNotesLink>
      <enclosure url="%(url)s%(fw_zip)s" sparkle:version="%(fw)s" type="application/octet-stream" />
    </item>
  </channel>
</rss>
""" % dict(url=URL, app=app_version, fw=fw_version, app_zip=app_zip, fw_zip=fw_zip))
