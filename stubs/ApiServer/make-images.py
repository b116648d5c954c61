# Writes the tiny PNG files that Data/*.json name into Data/files (python3, standard library only).
# The image-recognition reference images (the files of finders.json "mappings") are 16x16 noise
# in distinct brightness bands, stored uncompressed, so that byte histograms tell them apart;
# every other image is an 8x8 two-colour tile.
import glob, hashlib, json, os, re, random, struct, zlib

here = os.path.dirname(os.path.abspath(__file__))
data = os.path.join(here, "Data")
names = set()
for path in glob.glob(os.path.join(data, "*.json")):
    names.update(re.findall(r'[\w.-]+\.png', open(path, encoding="utf-8").read()))
refs = [f for files in json.load(open(os.path.join(data, "finders.json")))["mappings"]["cisterns"].values() for f in files]

def png(w, h, rows, level):
    chunk = lambda t, d: struct.pack(">I", len(d)) + t + d + struct.pack(">I", zlib.crc32(t + d))
    raw = b"".join(b"\0" + bytes(r) for r in rows)
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", w, h, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(raw, level)) + chunk(b"IEND", b""))

for name in sorted(names):
    seed = hashlib.md5(name.encode()).digest()
    if name in refs:
        band = 64 * sorted(refs).index(name) % 256
        rnd = random.Random(name)
        rows = [[band + rnd.randrange(64) for _ in range(48)] for _ in range(16)]
        body = png(16, 16, rows, 0)
    else:
        a, b = seed[:3], seed[3:6]
        rows = [[c for x in range(8) for c in (a if (x + y) % 4 < 2 else b)] for y in range(8)]
        body = png(8, 8, rows, 9)
    open(os.path.join(data, "files", name), "wb").write(body)
print(len(names), "images")
