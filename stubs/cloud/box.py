#!/usr/bin/env python3
"""Stand-in for the Box Content API 2.0 (stubs/cloud, port 10615).

Ixvazo/BoxApiClient.cs has fixed https://api.box.com and upload.box.com URLs and no setting for
them, so the client reaches this server through its own firewall setting (an HTTP CONNECT tunnel,
TLS as in _https.py). Served calls: multipart upload (/api/2.0/files/content), folder item
listing, file information, content download and delete. Files are kept in memory. The bearer
token is taken as given (no sign-in service).
"""
import hashlib
import itertools
import json
import time
from email.parser import BytesParser
from urllib.parse import urlparse

import _https
from _https import serve

PORT = 10615
files = {}          # id -> dict with name, parent, content, modified
ids = itertools.count(int(time.time()))


def resource(file_id):
    meta = files[file_id]
    moment = time.strftime("%Y-%m-%dT%H:%M:%S+00:00", time.gmtime(meta["modified"]))
    return {"type": "file", "id": file_id, "name": meta["name"], "size": len(meta["content"]),
            "etag": "0", "sha1": hashlib.sha1(meta["content"]).hexdigest(), "created_at": moment,
            "modified_at": moment, "parent": {"type": "folder", "id": meta["parent"]}}


class Handler(_https.Handler):
    def error(self, code, name, message):
        self.reply(code, {"type": "error", "status": code, "code": name, "message": message})

    def handle_any(self):
        url = urlparse(self.path)
        body = self.read_body()
        if not self.headers.get("Authorization", "").startswith("Bearer "):
            return self.error(401, "unauthorized", "Unauthorized")
        parts = url.path.strip("/").split("/")
        if self.command == "POST" and url.path == "/api/2.0/files/content":
            form = BytesParser().parsebytes(b"Content-Type: " + self.headers.get("Content-Type", "").encode() + b"\r\n\r\n" + body)
            attributes, content = {}, None
            for part in form.get_payload():
                if part.get_param("name", header="content-disposition") == "attributes":
                    attributes = json.loads(part.get_payload(decode=True))
                else:
                    content = part.get_payload(decode=True)
            if content is None or "name" not in attributes:
                return self.error(400, "bad_request", "Missing attributes or file part.")
            parent = attributes.get("parent", {}).get("id", "0")
            if any(f["name"] == attributes["name"] and f["parent"] == parent for f in files.values()):
                return self.error(409, "item_name_in_use", "Item with the same name already exists")
            file_id = str(next(ids))
            files[file_id] = {"name": attributes["name"], "parent": parent, "content": content, "modified": time.time()}
            return self.reply(201, {"total_count": 1, "entries": [resource(file_id)]})
        if parts[:2] == ["2.0", "folders"] and len(parts) == 4 and parts[3] == "items":
            entries = [resource(i) for i in sorted(files) if files[i]["parent"] == parts[2]]
            return self.reply(200, {"total_count": len(entries), "entries": entries, "offset": 0, "limit": 1000})
        if parts[:2] == ["2.0", "files"] and len(parts) >= 3:
            file_id = parts[2]
            if file_id not in files:
                return self.error(404, "not_found", "Not Found")
            if len(parts) == 4 and parts[3] == "content" and self.command == "GET":
                return self.reply(200, files[file_id]["content"], "application/octet-stream")
            if len(parts) == 3 and self.command == "GET":
                return self.reply(200, resource(file_id))
            if len(parts) == 3 and self.command == "DELETE":
                del files[file_id]
                return self.reply(204, b"")
        return self.error(400, "bad_request", "Unsupported call.")

    do_GET = do_POST = do_DELETE = handle_any


if __name__ == "__main__":
    serve(Handler, PORT, tunnel=True)
