#!/usr/bin/env python3
"""Stand-in for the Google Drive API v3 (stubs/cloud, HTTPS on port 10613).

Serves the file calls that Ixvazo/GoogleDriveClient.cs makes: resumable uploads (POST
/upload/drive/v3/files?uploadType=resumable answered with a session Location, then PUT of the
content), listing (/drive/v3/files, with the folder/non-folder mimeType queries the client sends),
file metadata, alt=media download and delete. Files are kept in memory. The bearer token is taken
as given (no sign-in service). TLS as in _https.py.
"""
import json
import time
import uuid
from urllib.parse import urlparse, unquote

import _https
from _https import serve

PORT = 10613
FOLDER = "application/vnd.google-apps.folder"
files = {}      # id -> metadata dict plus "content"
sessions = {}   # upload id -> metadata


def public(meta):
    shown = {k: v for k, v in meta.items() if k != "content"}
    if meta["mimeType"] != FOLDER:
        shown["size"] = str(len(meta["content"]))
    return shown


class Handler(_https.Handler):
    def error(self, code, reason, message):
        self.reply(code, {"error": {"code": code, "message": message, "errors": [{"reason": reason, "message": message}]}})

    def handle_any(self):
        url = urlparse(self.path)
        query = self.query()
        body = self.read_body()
        if not self.headers.get("Authorization", "").startswith("Bearer "):
            return self.error(401, "authError", "Invalid Credentials")
        now = time.strftime("%Y-%m-%dT%H:%M:%S.000Z", time.gmtime())
        if url.path == "/upload/drive/v3/files":
            if "upload_id" in query:
                meta = sessions.pop(query["upload_id"], None)
                if meta is None:
                    return self.error(404, "notFound", "Upload session not found.")
                meta["content"] = body
                meta["modifiedTime"] = now
                files[meta["id"]] = meta
                return self.reply(200, public(meta))
            if query.get("uploadType") != "resumable":
                return self.error(400, "badRequest", "Unsupported upload type.")
            given = json.loads(body or b"{}")
            meta = {"kind": "drive#file", "id": uuid.uuid4().hex[:20], "name": given.get("name", "Untitled"),
                    "mimeType": given.get("mimeType") or self.headers.get("X-Upload-Content-Type") or "application/octet-stream",
                    "parents": given.get("parents", ["root"]), "createdTime": now, "modifiedTime": now, "trashed": False}
            token = uuid.uuid4().hex
            sessions[token] = meta
            location = "https://%s/upload/drive/v3/files?uploadType=resumable&upload_id=%s" % (self.headers.get("Host"), token)
            return self.reply(200, b"", headers={"Location": location})
        if url.path == "/drive/v3/files":
            if self.command == "POST":
                given = json.loads(body or b"{}")
                meta = {"kind": "drive#file", "id": uuid.uuid4().hex[:20], "name": given.get("name", "Untitled"),
                        "mimeType": given.get("mimeType", "application/octet-stream"), "parents": given.get("parents", ["root"]),
                        "createdTime": now, "modifiedTime": now, "trashed": False, "content": b""}
                files[meta["id"]] = meta
                return self.reply(200, public(meta))
            q = query.get("q", "")
            listed = [m for m in files.values() if not m["trashed"]]
            if "mimeType != '%s'" % FOLDER in q:
                listed = [m for m in listed if m["mimeType"] != FOLDER]
            elif "mimeType = '%s'" % FOLDER in q:
                listed = [m for m in listed if m["mimeType"] == FOLDER]
            return self.reply(200, {"kind": "drive#fileList", "files": [public(m) for m in listed]})
        if url.path.startswith("/drive/v3/files/"):
            file_id = unquote(url.path[len("/drive/v3/files/"):])
            if file_id not in files:
                return self.error(404, "notFound", "File not found: %s." % file_id)
            if self.command == "DELETE":
                del files[file_id]
                return self.reply(204, b"")
            if query.get("alt") == "media":
                return self.reply(200, files[file_id]["content"], files[file_id]["mimeType"])
            return self.reply(200, public(files[file_id]))
        return self.error(404, "notFound", "Unsupported call.")

    do_GET = do_PUT = do_POST = do_DELETE = do_PATCH = handle_any


if __name__ == "__main__":
    serve(Handler, PORT)
