#!/usr/bin/env python3
"""Stand-in for the board and picture hosts that NijiView and the WIS2ch console read, which
cannot be reached here. Point the programs at it as their HTTP proxy (http_proxy=http://127.0.0.1:PORT):
it answers GET http://host/path with the bytes of stubs/board/host/path, and 404 where there is none.
Usage: python3 stubs/board_server.py [PORT]   (default 8931, bound to 127.0.0.1)"""
import os, sys, urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

BOARD = os.path.join(os.path.dirname(os.path.abspath(__file__)), "board")


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_GET(self):
        address = urllib.parse.urlsplit(self.path)
        path = os.path.join(BOARD, address.hostname or "", address.path.lstrip("/"))
        if os.path.isfile(path):
            with open(path, "rb") as f:
                body = f.read()
            self.send_response(200)
        else:
            body = b"not found"
            self.send_response(404)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8931), Handler)
print("serving on 127.0.0.1:%d" % server.server_port, flush=True)
server.serve_forever()
