#!/usr/bin/env python3
"""Stand-in for the Backblaze B2 native API v2 (stubs/cloud, port 10616).

Ixvazo/B2ApiClient.cs authorizes at the fixed https://api.backblazeb2.com and then uses the
apiUrl and downloadUrl the answer names, so the client reaches this server through its own
firewall setting (an HTTP CONNECT tunnel, TLS as in _https.py). It checks the application key
below, and serves the calls the client makes: b2_authorize_account, buckets (list, create,
delete), uploads (b2_get_upload_url, then the upload URL), file names and versions listings,
b2_get_file_info, b2_delete_file_version and downloads by name or id. Files are kept in memory.
"""
import base64
import hashlib
import itertools
import json
import time
import uuid
from urllib.parse import urlparse, unquote

import _https
from _https import serve

PORT = 10616
KEY_ID, KEY = "0011cloudtest", "K001cloudtestsecret"
TOKEN = "4_" + uuid.uuid4().hex
buckets = {}    # id -> name
files = {}      # file id -> dict
ids = itertools.count(1)


def info(file_id):
    f = files[file_id]
    return {"accountId": KEY_ID, "action": "upload", "bucketId": f["bucket"], "contentLength": len(f["data"]),
            "contentSha1": hashlib.sha1(f["data"]).hexdigest(), "contentType": f["type"], "fileId": file_id,
            "fileInfo": {}, "fileName": f["name"], "uploadTimestamp": f["time"]}


class Handler(_https.Handler):
    def error(self, code, name, message):
        self.reply(code, {"status": code, "code": name, "message": message})

    def content(self, file_id):
        f = files[file_id]
        return self.reply(200, f["data"], f["type"], {"X-Bz-File-Id": file_id, "X-Bz-File-Name": f["name"],
                                                     "X-Bz-Content-Sha1": hashlib.sha1(f["data"]).hexdigest()})

    def handle_any(self):
        url = urlparse(self.path)
        body = self.read_body()
        auth = self.headers.get("Authorization", "")
        call = url.path.rsplit("/", 1)[-1]
        if call == "b2_authorize_account":
            if auth != "Basic " + base64.b64encode(("%s:%s" % (KEY_ID, KEY)).encode()).decode():
                return self.error(401, "unauthorized", "Invalid authorization")
            base = "https://b2.localhost:%d" % PORT
            return self.reply(200, {"accountId": KEY_ID, "authorizationToken": TOKEN, "apiUrl": base, "downloadUrl": base,
                                    "recommendedPartSize": 100000000, "absoluteMinimumPartSize": 5000000,
                                    "allowed": {"capabilities": ["listBuckets", "writeFiles", "readFiles", "deleteFiles"],
                                                "bucketId": None, "bucketName": None, "namePrefix": None}})
        if auth != TOKEN and not auth.startswith("upload-"):
            return self.error(401, "bad_auth_token", "Invalid authorization token")
        if url.path.startswith("/upload/"):
            bucket = url.path[len("/upload/"):]
            file_id = "4_z%s_f%d" % (bucket, next(ids))
            name = unquote(self.headers.get("X-Bz-File-Name", ""))
            if hashlib.sha1(body).hexdigest() != self.headers.get("X-Bz-Content-Sha1", hashlib.sha1(body).hexdigest()):
                return self.error(400, "bad_request", "Checksum did not match data received")
            files[file_id] = {"bucket": bucket, "name": name, "data": body, "type": self.headers.get("Content-Type") or "b2/x-auto",
                              "time": int(time.time() * 1000)}
            return self.reply(200, info(file_id))
        if url.path.startswith("/file/"):
            bucket_name, _, name = url.path[len("/file/"):].partition("/")
            name = unquote(name)
            found = [i for i, f in files.items() if buckets.get(f["bucket"]) == bucket_name and f["name"] == name]
            if not found:
                return self.error(404, "not_found", "File not present: " + name)
            return self.content(max(found))
        args = self.query()
        if body.lstrip().startswith(b"{"):
            args.update(json.loads(body))
        if call == "b2_list_buckets":
            return self.reply(200, {"buckets": [{"accountId": KEY_ID, "bucketId": i, "bucketName": n, "bucketType": "allPrivate",
                                                 "bucketInfo": {}, "revision": 1} for i, n in buckets.items()]})
        if call == "b2_create_bucket":
            if args.get("bucketName") in buckets.values():
                return self.error(400, "duplicate_bucket_name", "Bucket name is already in use.")
            bucket_id = uuid.uuid4().hex[:24]
            buckets[bucket_id] = args.get("bucketName")
            return self.reply(200, {"accountId": KEY_ID, "bucketId": bucket_id, "bucketName": buckets[bucket_id],
                                    "bucketType": args.get("bucketType") or "allPrivate", "bucketInfo": {}, "revision": 1})
        if call == "b2_delete_bucket":
            bucket_id = args.get("bucketId")
            if bucket_id not in buckets:
                return self.error(400, "bad_bucket_id", "Invalid bucketId: " + str(bucket_id))
            if any(f["bucket"] == bucket_id for f in files.values()):
                return self.error(400, "cannot_delete_non_empty_bucket", "Cannot delete non-empty bucket")
            return self.reply(200, {"accountId": KEY_ID, "bucketId": bucket_id, "bucketName": buckets.pop(bucket_id),
                                    "bucketType": "allPrivate", "bucketInfo": {}, "revision": 1})
        if call == "b2_get_upload_url":
            bucket_id = args.get("bucketId")
            if bucket_id not in buckets:
                return self.error(400, "bad_bucket_id", "Invalid bucketId: " + str(bucket_id))
            return self.reply(200, {"bucketId": bucket_id, "uploadUrl": "https://b2.localhost:%d/upload/%s" % (PORT, bucket_id),
                                    "authorizationToken": "upload-" + uuid.uuid4().hex})
        if call in ("b2_list_file_names", "b2_list_file_versions"):
            prefix = args.get("prefix", "")
            listed = sorted((i for i, f in files.items() if f["bucket"] == args.get("bucketId") and f["name"].startswith(prefix)),
                            key=lambda i: (files[i]["name"], i))
            return self.reply(200, {"files": [info(i) for i in listed], "nextFileName": None, "nextFileId": None})
        if call in ("b2_get_file_info", "b2_download_file_by_id", "b2_delete_file_version"):
            file_id = args.get("fileId")
            if file_id not in files:
                return self.error(404, "file_not_present", "File not present: " + str(file_id))
            if call == "b2_get_file_info":
                return self.reply(200, info(file_id))
            if call == "b2_download_file_by_id":
                return self.content(file_id)
            files.pop(file_id)
            return self.reply(200, {"fileId": file_id, "fileName": args.get("fileName")})
        return self.error(400, "bad_request", "Unsupported call: " + call)

    do_GET = do_POST = do_HEAD = handle_any


if __name__ == "__main__":
    serve(Handler, PORT, tunnel=True)
