#!/usr/bin/env python3
# Stand-in for the update server: serves version.sys and bralatix.zip, zipped from release/ at start, on 127.0.0.1.
# Usage: server.py PORT [PACE], PACE being the seconds it waits after each 64 bytes it sends.
import http.server, os, shutil, sys, tempfile, time

here = os.path.dirname(os.path.abspath(__file__))
root = tempfile.mkdtemp()
shutil.copy(os.path.join(here, "version.sys"), root)
shutil.make_archive(os.path.join(root, "bralatix"), "zip", os.path.join(here, "release"))
pace = float(sys.argv[2]) if len(sys.argv) > 2 else 0

class Handler(http.server.SimpleHTTPRequestHandler):
    def copyfile(self, source, output):
        while chunk := source.read(64):
            output.write(chunk)
            output.flush()
            time.sleep(pace)

http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), lambda *a: Handler(*a, directory=root)).serve_forever()
