#!/usr/bin/env python3
"""Stand-in for a Hadoop WebHDFS name node and data node (stubs/cloud, port 10611).

Serves the WebHDFS REST calls that Ixvazo/WebHdfsClient.cs makes under /webhdfs/v1: CREATE and
APPEND (answering noredirect with a data-node Location on this server, then taking the data),
OPEN, LISTSTATUS, GETFILESTATUS, MKDIRS, RENAME and DELETE. Files and folders are kept in memory.
No sign-in is rebuilt: the user.name parameter is taken as given.
"""
import json
import time
from http.server import ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs, quote, unquote

import _https

PORT = 10611
PREFIX = "/webhdfs/v1"
files = {}
folders = {"/"}


def status(path):
    now = int(time.time() * 1000)
    name = path.rstrip("/").rsplit("/", 1)[-1]
    if path in files:
        return {"pathSuffix": name, "type": "FILE", "length": len(files[path]), "owner": "hdfs",
                "group": "supergroup", "permission": "644", "modificationTime": now,
                "accessTime": now, "blockSize": 134217728, "replication": 1, "childrenNum": 0}
    return {"pathSuffix": name, "type": "DIRECTORY", "length": 0, "owner": "hdfs",
            "group": "supergroup", "permission": "755", "modificationTime": now,
            "accessTime": now, "blockSize": 0, "replication": 0, "childrenNum": 0}


class Handler(_https.Handler):
    def error(self, code, exception, message):
        self.reply(code, {"RemoteException": {"exception": exception, "message": message}})

    def handle_any(self):
        url = urlparse(self.path)
        query = {k.lower(): v[0] for k, v in parse_qs(url.query).items()}
        if not url.path.startswith(PREFIX):
            return self.error(404, "FileNotFoundException", "Not a WebHDFS path")
        path = "/" + unquote(url.path[len(PREFIX):]).strip("/")
        data = self.read_body()
        op = query.get("op", "").upper()
        if op in ("CREATE", "APPEND") and query.get("datanode") != "true":
            if op == "CREATE" and path in files and query.get("overwrite") != "true":
                return self.error(403, "FileAlreadyExistsException", path + " already exists")
            if op == "APPEND" and path not in files:
                return self.error(404, "FileNotFoundException", "File " + path + " does not exist.")
            location = "http://127.0.0.1:%d%s%s?op=%s&datanode=true" % (PORT, PREFIX, quote(path), op)
            return self.reply(200, {"Location": location})
        if op == "CREATE":
            files[path] = data
            parent = path.rsplit("/", 1)[0] or "/"
            folders.add(parent)
            return self.reply(201, b"", "application/octet-stream")
        if op == "APPEND":
            files[path] += data
            return self.reply(200, b"", "application/octet-stream")
        if op == "OPEN":
            if path not in files:
                return self.error(404, "FileNotFoundException", "File " + path + " does not exist.")
            content = files[path]
            offset = int(query.get("offset", 0))
            end = len(content) if "length" not in query else offset + int(query["length"])
            return self.reply(200, content[offset:end], "application/octet-stream")
        if op == "GETFILESTATUS":
            if path not in files and path not in folders:
                return self.error(404, "FileNotFoundException", "File does not exist: " + path)
            return self.reply(200, {"FileStatus": status(path)})
        if op == "LISTSTATUS":
            if path in files:
                return self.reply(200, {"FileStatuses": {"FileStatus": [status(path)]}})
            if path not in folders:
                return self.error(404, "FileNotFoundException", "File " + path + " does not exist.")
            base = path.rstrip("/") + "/"
            children = sorted(p for p in set(files) | folders
                              if p != path and p.startswith(base) and "/" not in p[len(base):])
            return self.reply(200, {"FileStatuses": {"FileStatus": [status(p) for p in children]}})
        if op == "MKDIRS":
            folders.add(path)
            return self.reply(200, {"boolean": True})
        if op == "RENAME":
            target = "/" + query.get("destination", "").strip("/")
            if path in files:
                files[target] = files.pop(path)
                return self.reply(200, {"boolean": True})
            return self.reply(200, {"boolean": False})
        if op == "DELETE":
            if path in files:
                del files[path]
                return self.reply(200, {"boolean": True})
            if path in folders:
                inside = [p for p in set(files) | folders if p.startswith(path.rstrip("/") + "/")]
                if inside and query.get("recursive") != "true":
                    return self.error(403, "PathIsNotEmptyDirectoryException", path + " is non empty")
                for p in inside:
                    files.pop(p, None)
                    folders.discard(p)
                folders.discard(path)
                return self.reply(200, {"boolean": True})
            return self.reply(200, {"boolean": False})
        return self.error(400, "IllegalArgumentException", "Invalid value for webhdfs parameter \"op\": " + op)

    do_GET = do_PUT = do_POST = do_DELETE = handle_any


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
