#!/usr/bin/env python3
"""
Stand-in for the two servers the programs talk to (Python 3 standard library only):
- the middleware "http://middleware.example:5000" (Infrastructure's MiddlewareHealthChecker, TelemetryService,
  FeedbackService): GET / answers the JSON int 200; POST /telemetry-request-batch takes the JSON
  array of TelemetryRequest {Id, Event, Data}, decrypts each Data (RSA PKCS#1 v1.5 made by EncryptData,
  stubs/communication.c, under the key pair stubs/communication_key.xml) to the SHA-256 of the event
  JSON, appends every event to the events file as one JSON line and answers 200 (400, the code's
  "invalid request", when a Data does not match its event);
- the update host "https://downloads.example" (Infrastructure's RemoteUpdateJsonFetcher): GET
  /selmeza/md_updates.json?nocache=<ms> answers the update JSON file as it is. The file shipped here
  carries no valid signature (no key is made for it), so JsonSignChecker refuses it.
Every path is answered on every port given. run.sh starts it and maps the host names to 127.0.0.1.
"""
import argparse
import base64
import os
import hashlib
import json
import re
import ssl
import sys
import threading
import xml.etree.ElementTree as ET
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

HERE = os.path.dirname(os.path.abspath(__file__))


def load_key(path):
    root = ET.parse(path).getroot()
    num = lambda tag: int.from_bytes(base64.b64decode(root.findtext(tag)), "big")
    return num("Modulus"), num("D")


def decrypt(data_b64, key):
    """RSA PKCS#1 v1.5 decryption; None when Data is not such a block."""
    n, d = key
    k = (n.bit_length() + 7) // 8
    try:
        block = pow(int.from_bytes(base64.b64decode(data_b64), "big"), d, n).to_bytes(k, "big")
    except (ValueError, TypeError):
        return None
    end = block.find(b"\0", 2)
    if block[:2] != b"\0\2" or end < 10:
        return None
    return block[end + 1:]


_ws = re.compile(r"\s*")
_decoder = json.JSONDecoder()


def raw_requests(text):
    """The batch's objects as {name: (value, raw JSON text of the value)}: the event is hashed as sent."""
    i = _ws.match(text, 0).end()
    if text[i:i + 1] != "[":
        raise ValueError("not a JSON array")
    i += 1
    while True:
        i = _ws.match(text, i).end()
        if text[i:i + 1] == "]":
            return
        if text[i:i + 1] != "{":
            raise ValueError("not an object")
        i, fields = i + 1, {}
        while True:
            i = _ws.match(text, i).end()
            if text[i:i + 1] == "}":
                i += 1
                break
            name, i = _decoder.raw_decode(text, i)
            i = _ws.match(text, i).end() + 1  # ':'
            start = _ws.match(text, i).end()
            value, i = _decoder.raw_decode(text, start)
            fields[name] = (value, text[start:i])
            i = _ws.match(text, i).end()
            if text[i:i + 1] == ",":
                i += 1
        yield fields
        i = _ws.match(text, i).end()
        if text[i:i + 1] == ",":
            i += 1


class Handler(BaseHTTPRequestHandler):
    server_version = "SelmeZaStandIn"

    def answer(self, code, body, content_type="application/json"):
        data = body.encode("utf-8") if isinstance(body, str) else body
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        path = urlsplit(self.path).path
        if path == "/":
            self.answer(200, "200")
        elif path == "/selmeza/md_updates.json":
            with open(self.server.cfg.update_json, "rb") as f:
                self.answer(200, f.read())
        else:
            self.answer(404, "404")

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8")
        if urlsplit(self.path).path != "/telemetry-request-batch":
            self.answer(404, "404")
            return
        try:
            requests = list(raw_requests(body))
        except ValueError:
            self.answer(200, "400")
            return
        lines, all_verified = [], True
        for r in requests:
            event, event_raw = r.get("Event", (None, "null"))
            digest = decrypt(r.get("Data", ("", ""))[0] or "", self.server.cfg.key)
            verified = digest == hashlib.sha256(event_raw.encode("utf-8")).digest()
            all_verified &= verified
            lines.append(json.dumps({"received": datetime.now(timezone.utc).isoformat(),
                                     "id": r.get("Id", (None,))[0], "verified": verified,
                                     "event": event}, ensure_ascii=False))
        with self.server.lock, open(self.server.cfg.events, "a", encoding="utf-8") as f:
            f.writelines(line + "\n" for line in lines)
        self.answer(200, "200" if all_verified else "400")

    def log_message(self, fmt, *args):
        sys.stderr.write("%s %s\n" % (self.address_string(), fmt % args))


def main():
    p = argparse.ArgumentParser(description=__doc__.strip().splitlines()[0])
    p.add_argument("--host", default="127.0.0.1")
    p.add_argument("--http-port", type=int, action="append", help="plain HTTP port(s), default 5000")
    p.add_argument("--https-port", type=int, action="append", help="HTTPS port(s), needs --cert/--cert-key")
    p.add_argument("--cert", help="PEM certificate (chain) for HTTPS")
    p.add_argument("--cert-key", help="PEM private key for HTTPS")
    p.add_argument("--events", default=HERE + "/out/events.ndjson", help="received events, one JSON line each")
    p.add_argument("--update-json", default=HERE + "/md_updates.json")
    p.add_argument("--key", default=HERE + "/../communication_key.xml", help="EncryptData's key pair (.NET RSA XML)")
    cfg = p.parse_args()
    cfg.key = load_key(cfg.key)
    os.makedirs(os.path.dirname(os.path.abspath(cfg.events)), exist_ok=True)

    servers = []
    for port in cfg.http_port or [5000]:
        servers.append(ThreadingHTTPServer((cfg.host, port), Handler))
    for port in cfg.https_port or []:
        s = ThreadingHTTPServer((cfg.host, port), Handler)
        ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        ctx.minimum_version = ssl.TLSVersion.TLSv1_2
        ctx.load_cert_chain(cfg.cert, cfg.cert_key)
        s.socket = ctx.wrap_socket(s.socket, server_side=True)
        servers.append(s)
    lock = threading.Lock()
    for s in servers:
        s.cfg, s.lock = cfg, lock
        threading.Thread(target=s.serve_forever, daemon=True).start()
        print("listening on %s:%d" % s.server_address[:2], flush=True)
    try:
        threading.Event().wait()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
