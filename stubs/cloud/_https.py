"""Shared serving code for the HTTPS stand-ins of stubs/cloud (imported, not started itself).

serve() runs a handler over TLS with the certificate that .ci/servers/15-cloud.sh makes. With
tunnel=True each connection first takes an HTTP CONNECT, as sent by a client whose firewall
setting points here because its API hosts are fixed, and TLS starts after the 200 answer.
"""
import json
import ssl
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

CERT = "/tmp/security-ci/cloud/cert.pem"
KEY = "/tmp/security-ci/cloud/key.pem"


class Handler(BaseHTTPRequestHandler):
    """Base of the stand-ins' handlers: an HTTP/1.1 reply with its length; a dict or list body
    goes as JSON, a text body as UTF-8."""
    protocol_version = "HTTP/1.1"

    def reply(self, code, body=b"", kind="application/json", headers=None):
        if isinstance(body, (dict, list)):
            body = json.dumps(body).encode()
        elif isinstance(body, str):
            body = body.encode()
        self.send_response(code)
        self.send_header("Content-Type", kind)
        for name, value in (headers or {}).items():
            self.send_header(name, value)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(body)

    def read_body(self):
        length = int(self.headers.get("Content-Length") or 0)
        return self.rfile.read(length) if length else b""

    def query(self):
        return {k: v[0] for k, v in parse_qs(urlparse(self.path).query).items()}

    def log_message(self, fmt, *args):
        sys.stderr.write("%s\n" % (fmt % args))


class TunnelServer(ThreadingHTTPServer):
    """Answers the client's CONNECT, then speaks TLS on the same connection."""

    def finish_request(self, request, client_address):
        head = b""
        while b"\r\n\r\n" not in head:
            part = request.recv(1)
            if not part:
                return
            head += part
        if not head.startswith(b"CONNECT "):
            request.sendall(b"HTTP/1.1 405 Method Not Allowed\r\nContent-Length: 0\r\n\r\n")
            return
        request.sendall(b"HTTP/1.1 200 Connection established\r\n\r\n")
        self.RequestHandlerClass(self.context.wrap_socket(request, server_side=True), client_address, self)


def serve(handler, port, tunnel=False):
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(CERT, KEY)
    if tunnel:
        server = TunnelServer(("127.0.0.1", port), handler)
        server.context = context
    else:
        server = ThreadingHTTPServer(("127.0.0.1", port), handler)
        server.socket = context.wrap_socket(server.socket, server_side=True)
    server.serve_forever()
