#!/usr/bin/env python3
"""Stand-in for the SailPlay CRM on 127.0.0.1 at the port given as its argument: it keeps each
purchase posted to /api/v2/purchases/new/ and answers 404 elsewhere."""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qsl

purchases = []


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        if self.path != "/api/v2/purchases/new/":
            return self.send_error(404)
        form = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode()
        purchase = {"id": len(purchases) + 1, **dict(parse_qsl(form))}
        purchases.append(purchase)
        print(f"purchase {purchase}", flush=True)
        body = json.dumps({"status": "ok", "purchase": purchase}).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        self.send_error(404)

    def log_message(self, *args):
        pass


HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
