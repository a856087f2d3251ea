#!/usr/bin/env python3
"""Stand-in for the Dropbox API v2 (stubs/cloud, port 10614).

Ixvazo/RemoteSessionBase.cs has fixed https://api.dropboxapi.com and content.dropboxapi.com URLs
and no setting for them, so the client reaches this server through its own firewall setting (an
HTTP CONNECT tunnel). Each connection starts with CONNECT, is answered 200, and then carries TLS
(see _https.py). Served calls:
files/upload_session/start, append_v2 and finish, files/list_folder, files/download and
files/delete_v2. Files are kept in memory. The bearer token is taken as given (no sign-in service).
"""
import hashlib
import json
import time
import uuid

import _https
from _https import serve

PORT = 10614
files = {}      # lower-case path -> (display path, bytes, modified)
sessions = {}   # session id -> bytes received


def metadata(lower):
    display, data, stamp = files[lower]
    moment = time.strftime("%Y-%m-%dT%H:%M:%SZ", time.gmtime(stamp))
    return {".tag": "file", "name": display.rsplit("/", 1)[-1], "path_lower": lower, "path_display": display,
            "id": "id:" + hashlib.sha1(lower.encode()).hexdigest()[:12], "client_modified": moment,
            "server_modified": moment, "rev": hashlib.sha1(data).hexdigest()[:16], "size": len(data),
            "is_downloadable": True, "content_hash": hashlib.sha256(data).hexdigest()}


class Handler(_https.Handler):
    def error(self, code, summary, tag):
        self.reply(code, {"error_summary": summary, "error": {".tag": tag}})

    def do_POST(self):
        body = self.read_body()
        if not self.headers.get("Authorization", "").startswith("Bearer "):
            return self.error(401, "invalid_access_token/", "invalid_access_token")
        arg = json.loads(self.headers.get("Dropbox-API-Arg") or (body.decode() if body and self.headers.get("Content-Type", "").startswith("application/json") else "{}") or "{}")
        call = self.path.split("?", 1)[0]
        if call == "/2/files/upload_session/start":
            session = uuid.uuid4().hex
            sessions[session] = body
            return self.reply(200, {"session_id": session})
        if call in ("/2/files/upload_session/append_v2", "/2/files/upload_session/finish"):
            cursor = arg.get("cursor", {})
            session = cursor.get("session_id")
            if session not in sessions:
                return self.error(409, "lookup_failed/not_found/", "lookup_failed")
            if cursor.get("offset") != len(sessions[session]):
                return self.error(409, "lookup_failed/incorrect_offset/", "lookup_failed")
            sessions[session] += body
            if call.endswith("append_v2"):
                return self.reply(200, b"null")
            path = arg["commit"]["path"]
            if path.lower() in files and arg["commit"].get("mode") == "add":
                return self.error(409, "path/conflict/file/", "path")
            files[path.lower()] = (path, sessions.pop(session), time.time())
            return self.reply(200, metadata(path.lower()))
        if call == "/2/files/list_folder":
            base = arg.get("path", "").rstrip("/").lower()
            entries = [metadata(p) for p in sorted(files) if p.rsplit("/", 1)[0] == base]
            return self.reply(200, {"entries": entries, "cursor": uuid.uuid4().hex, "has_more": False})
        if call == "/2/files/download":
            lower = arg.get("path", "").lower()
            if lower not in files:
                return self.error(409, "path/not_found/", "path")
            return self.reply(200, files[lower][1], "application/octet-stream",
                              {"Dropbox-API-Result": json.dumps(metadata(lower))})
        if call == "/2/files/delete_v2":
            lower = arg.get("path", "").lower()
            if lower not in files:
                return self.error(409, "path_lookup/not_found/", "path_lookup")
            gone = metadata(lower)
            del files[lower]
            return self.reply(200, {"metadata": gone})
        return self.error(400, "unsupported/", "unsupported")


if __name__ == "__main__":
    serve(Handler, PORT, tunnel=True)
