#!/usr/bin/env python3
"""Stand-in for the Azure Files REST API (stubs/cloud, HTTPS on port 10617).

Azurite serves blobs but no file shares. This server serves the share, directory and file calls
that Ixvazo/IFileShareOperations.cs makes on https://<account>.file.localhost:10617 (the client's
Endpoint setting): create, list and delete shares; create, list and delete directories; create
files, put ranges, get properties, get and delete files; EnumerationResults XML for listings.
Shares are kept in memory. The SharedKey header is required but taken as given (no key check).
TLS as in _https.py.
"""
import re
import time
from email.utils import formatdate
from urllib.parse import urlparse, unquote
from xml.sax.saxutils import escape

import _https
from _https import serve

PORT = 10617
shares = {}     # share -> {"dirs": set(), "files": {path: bytearray}}


class Handler(_https.Handler):
    def reply(self, code, body=b"", kind="application/xml", headers=None):
        super().reply(code, body, kind, dict(headers or {}, **{"x-ms-version": "2019-02-02"}))

    def error(self, code, name, message):
        self.reply(code, "<?xml version=\"1.0\" encoding=\"utf-8\"?><Error><Code>%s</Code><Message>%s</Message></Error>" % (name, escape(message)))

    def handle_any(self):
        url = urlparse(self.path)
        query = self.query()
        body = self.read_body()
        if not self.headers.get("Authorization", "").startswith("SharedKey ") and "sig" not in query:
            return self.error(403, "AuthenticationFailed", "Server failed to authenticate the request.")
        parts = unquote(url.path).strip("/").split("/", 1)
        share, path = parts[0], parts[1].strip("/") if len(parts) > 1 else ""
        restype, comp = query.get("restype"), query.get("comp")
        stamp = formatdate(time.time(), usegmt=True)
        if not share:
            if comp == "list":
                listed = "".join("<Share><Name>%s</Name><Properties><Last-Modified>%s</Last-Modified><Etag>\"0x1\"</Etag><Quota>5120</Quota></Properties></Share>"
                                 % (escape(s), stamp) for s in sorted(shares))
                return self.reply(200, "<?xml version=\"1.0\" encoding=\"utf-8\"?><EnumerationResults><Shares>%s</Shares><NextMarker /></EnumerationResults>" % listed)
            return self.error(400, "InvalidQueryParameterValue", "Unsupported account call.")
        if restype == "share" and not path:
            if self.command == "PUT":
                if share in shares:
                    return self.error(409, "ShareAlreadyExists", "The specified share already exists.")
                shares[share] = {"dirs": {""}, "files": {}}
                return self.reply(201, b"", headers={"ETag": "\"0x1\"", "Last-Modified": stamp})
            if share not in shares:
                return self.error(404, "ShareNotFound", "The specified share does not exist.")
            if self.command == "DELETE":
                del shares[share]
                return self.reply(202, b"")
            return self.reply(200, b"", headers={"ETag": "\"0x1\"", "Last-Modified": stamp, "x-ms-share-quota": "5120"})
        if share not in shares:
            return self.error(404, "ShareNotFound", "The specified share does not exist.")
        store = shares[share]
        if restype == "directory":
            if comp == "list":
                if path not in store["dirs"]:
                    return self.error(404, "ResourceNotFound", "The specified resource does not exist.")
                base = path + "/" if path else ""
                dirs = "".join("<Directory><Name>%s</Name><Properties /></Directory>" % escape(d[len(base):])
                               for d in sorted(store["dirs"]) if d and d.startswith(base) and "/" not in d[len(base):])
                files = "".join("<File><Name>%s</Name><Properties><Content-Length>%d</Content-Length></Properties></File>" % (escape(f[len(base):]), len(data))
                                for f, data in sorted(store["files"].items()) if f.startswith(base) and "/" not in f[len(base):])
                return self.reply(200, "<?xml version=\"1.0\" encoding=\"utf-8\"?><EnumerationResults ShareName=\"%s\" DirectoryPath=\"%s\"><Entries>%s%s</Entries><NextMarker /></EnumerationResults>"
                                  % (escape(share), escape(path), dirs, files))
            if self.command == "PUT":
                store["dirs"].add(path)
                return self.reply(201, b"", headers={"ETag": "\"0x1\"", "Last-Modified": stamp})
            if self.command == "DELETE":
                if any(f.startswith(path + "/") for f in store["files"]) or any(d.startswith(path + "/") for d in store["dirs"]):
                    return self.error(409, "DirectoryNotEmpty", "The specified directory is not empty.")
                store["dirs"].discard(path)
                return self.reply(202, b"")
            if path not in store["dirs"]:
                return self.error(404, "ResourceNotFound", "The specified resource does not exist.")
            return self.reply(200, b"", headers={"ETag": "\"0x1\"", "Last-Modified": stamp})
        if self.command == "PUT" and comp == "range":
            if path not in store["files"]:
                return self.error(404, "ResourceNotFound", "The specified resource does not exist.")
            match = re.match(r"bytes=(\d+)-(\d+)", self.headers.get("x-ms-range") or self.headers.get("Range") or "")
            start, end = int(match.group(1)), int(match.group(2))
            data = store["files"][path]
            if self.headers.get("x-ms-write", "update") == "clear":
                data[start:end + 1] = bytes(end + 1 - start)
            else:
                data[start:start + len(body)] = body
            return self.reply(201, b"", headers={"ETag": "\"0x2\"", "Last-Modified": stamp})
        if self.command == "PUT":
            if (self.headers.get("x-ms-type") or "").lower() != "file":
                return self.error(400, "MissingRequiredHeader", "x-ms-type is required.")
            parent = path.rsplit("/", 1)[0] if "/" in path else ""
            if parent not in store["dirs"]:
                return self.error(404, "ParentNotFound", "The specified parent path does not exist.")
            store["files"][path] = bytearray(int(self.headers.get("x-ms-content-length") or 0))
            return self.reply(201, b"", headers={"ETag": "\"0x1\"", "Last-Modified": stamp})
        if path not in store["files"]:
            return self.error(404, "ResourceNotFound", "The specified resource does not exist.")
        data = bytes(store["files"][path])
        if self.command == "DELETE":
            del store["files"][path]
            return self.reply(202, b"")
        headers = {"ETag": "\"0x1\"", "Last-Modified": stamp, "x-ms-type": "File"}
        match = re.match(r"bytes=(\d+)-(\d*)", self.headers.get("x-ms-range") or self.headers.get("Range") or "")
        if match:
            end = int(match.group(2)) + 1 if match.group(2) else len(data)
            return self.reply(206, data[int(match.group(1)):end], "application/octet-stream", headers)
        return self.reply(200, data, "application/octet-stream", headers)

    do_GET = do_PUT = do_DELETE = do_HEAD = handle_any


if __name__ == "__main__":
    serve(Handler, PORT)
