#!/usr/bin/env python3
"""Stand-in for the Click-to-Run server, for tests and tries on a machine that
can't reach it. It serves GET requests from a folder, mapping the URL's path to
a file under that folder; it takes both a proxy's absolute URIs
('GET http://host/path') and plain paths.

Usage: c2r-server.py PORT FOLDER [PAUSE]
PAUSE is the number of seconds to wait between chunks of a file (default 0),
so that a download can be stopped midway.
"""
import http.server
import os
import sys
import time
import urllib.parse

CHUNK_SIZE = 1024


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        path = urllib.parse.unquote(urllib.parse.urlsplit(self.path).path)
        file_path = os.path.realpath(os.path.join(self.server.folder, path.lstrip("/")))
        if not file_path.startswith(self.server.folder + os.sep) or not os.path.isfile(file_path):
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Type", "application/octet-stream")
        self.send_header("Content-Length", str(os.path.getsize(file_path)))
        self.end_headers()
        try:
            with open(file_path, "rb") as f:
                while True:
                    chunk = f.read(CHUNK_SIZE)
                    if not chunk:
                        break
                    self.wfile.write(chunk)
                    self.wfile.flush()
                    time.sleep(self.server.pause)
        except (BrokenPipeError, ConnectionResetError):
            pass


def main():
    port, folder = int(sys.argv[1]), sys.argv[2]
    server = http.server.ThreadingHTTPServer(("127.0.0.1", port), Handler)
    server.folder = os.path.realpath(folder)
    server.pause = float(sys.argv[3]) if len(sys.argv) > 3 else 0.0
    server.serve_forever()


if __name__ == "__main__":
    main()
