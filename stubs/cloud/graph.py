#!/usr/bin/env python3
"""Stand-in for OneDrive through Microsoft Graph (stubs/cloud, HTTPS on port 10612).

Serves the drive-item calls that Ixvazo/GraphDriveClient.cs makes under /v1.0/me/drive, with
items addressed by path (root:/a/b:) or id: item metadata, children listings, upload sessions
(createUploadSession, then PUT ranges to the upload URL), content download and delete. Items are
kept in memory. The bearer token is taken as given (no sign-in service). TLS as in _https.py.
"""
import hashlib
import json
import re
import time
import uuid

import _https
from _https import serve
from urllib.parse import urlparse, unquote

PORT = 10612
files = {}      # path -> (bytes, modified)
folders = {"/"}
sessions = {}   # token -> (path, received bytes)


def item_id(path):
    return hashlib.sha1(path.encode()).hexdigest()[:16].upper()


def resource(path):
    stamp = time.strftime("%Y-%m-%dT%H:%M:%SZ", time.gmtime(files[path][1] if path in files else time.time()))
    parent = path.rsplit("/", 1)[0] or "/"
    item = {"id": item_id(path), "name": path.rsplit("/", 1)[-1], "eTag": "\"%s\"" % item_id(path),
            "createdDateTime": stamp, "lastModifiedDateTime": stamp,
            "parentReference": {"driveId": "standin", "id": item_id(parent), "path": "/drive/root:" + (parent if parent != "/" else "")}}
    if path in files:
        item["size"] = len(files[path][0])
        item["file"] = {"mimeType": "application/octet-stream"}
    else:
        item["size"] = 0
        item["folder"] = {"childCount": len(children(path))}
    return item


def store(path, data):
    """Keeps a file; its parent folders come into being as OneDrive makes them."""
    files[path] = (data, time.time())
    parent = path.rsplit("/", 1)[0]
    while parent:
        folders.add(parent)
        parent = parent.rsplit("/", 1)[0]


def children(path):
    base = path.rstrip("/") + "/"
    return sorted(p for p in set(files) | folders if p != path and p.startswith(base) and "/" not in p[len(base):])


class Handler(_https.Handler):
    def error(self, code, name, message):
        self.reply(code, {"error": {"code": name, "message": message}})

    def resolve(self, rest):
        """Maps the part after /me/drive to (path, action)."""
        match = re.match(r"^/items/([^/:]+)(.*)$", rest)
        if match:
            ids = {item_id(p): p for p in set(files) | folders}
            if match.group(1) not in ids and match.group(1) != "root":
                return None, None
            path, rest = (ids.get(match.group(1), "/"), match.group(2))
        elif rest.startswith("/root"):
            path, rest = "/", rest[len("/root"):]
        else:
            return None, None
        action = ""
        if rest.startswith(":"):
            inner, _, after = rest[1:].partition(":")
            path = "/" + "/".join(s for s in (path.strip("/") + "/" + inner.strip("/")).split("/") if s)
            rest = after
        if rest.startswith("/"):
            action = rest[1:]
        return path, action

    def handle_any(self):
        url = urlparse(self.path)
        body = self.read_body()
        if url.path.startswith("/upload/"):
            return self.upload(url.path[len("/upload/"):], body)
        if not self.headers.get("Authorization", "").startswith("Bearer "):
            return self.error(401, "InvalidAuthenticationToken", "Access token is empty.")
        prefix = "/v1.0/me/drive"
        if not url.path.startswith(prefix):
            return self.error(400, "invalidRequest", "Unsupported segment.")
        path, action = self.resolve(unquote(url.path[len(prefix):]))
        if path is None:
            return self.error(404, "itemNotFound", "The resource could not be found.")
        if action == "createUploadSession" and self.command == "POST":
            token = uuid.uuid4().hex
            sessions[token] = (path, b"")
            return self.reply(200, {"uploadUrl": "https://%s/upload/%s" % (self.headers.get("Host"), token),
                                    "expirationDateTime": time.strftime("%Y-%m-%dT%H:%M:%SZ", time.gmtime(time.time() + 3600))})
        if action == "content" and self.command == "PUT":
            store(path, body)
            return self.reply(201, resource(path))
        if path not in files and path not in folders:
            return self.error(404, "itemNotFound", "The resource could not be found.")
        if action == "children" and self.command == "GET":
            return self.reply(200, {"value": [resource(p) for p in children(path)]})
        if action == "content" and self.command == "GET":
            if path not in files:
                return self.error(400, "notSupported", "Folders have no content.")
            return self.reply(200, files[path][0], "application/octet-stream")
        if action == "" and self.command == "GET":
            return self.reply(200, resource(path))
        if action == "" and self.command == "DELETE":
            for p in [p for p in set(files) | folders if p == path or p.startswith(path.rstrip("/") + "/")]:
                files.pop(p, None)
                folders.discard(p)
            return self.reply(204, b"")
        return self.error(400, "invalidRequest", "Unsupported call.")

    def upload(self, token, body):
        if token not in sessions:
            return self.error(404, "itemNotFound", "The upload session was not found.")
        path, received = sessions[token]
        match = re.match(r"bytes (\d+)-(\d+)/(\d+)", self.headers.get("Content-Range", ""))
        if self.command == "DELETE":
            del sessions[token]
            return self.reply(204, b"")
        if not match or int(match.group(1)) != len(received):
            return self.error(416, "invalidRange", "Fragment overlap or gap.")
        received += body
        if len(received) < int(match.group(3)):
            sessions[token] = (path, received)
            return self.reply(202, {"nextExpectedRanges": ["%d-" % len(received)]})
        del sessions[token]
        store(path, received)
        return self.reply(201, resource(path))

    do_GET = do_PUT = do_POST = do_DELETE = do_PATCH = handle_any


if __name__ == "__main__":
    serve(Handler, PORT)
