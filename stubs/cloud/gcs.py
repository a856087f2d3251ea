#!/usr/bin/env python3
"""Stand-in for the Google Cloud Storage XML (S3-compatible) API with HMAC keys (stubs/cloud,
port 10610).

s3rver accepts only AWS signatures, while Ixvazo/S3ClientBase.cs signs Google Cloud Storage
requests with the GOOG4-HMAC-SHA256 scheme. This server checks that signature against the HMAC
key pair below and serves the calls the client makes: create, list (ListBucketResult) and delete
buckets; put, get, head and delete objects. Buckets and objects are kept in memory.
"""
import hashlib
import hmac
import time
from email.utils import formatdate
from http.server import ThreadingHTTPServer
from urllib.parse import urlparse, unquote, quote
from xml.sax.saxutils import escape

import _https

PORT = 10610
KEYS = {"GOOG1CLOUDTEST": "cloud-test-secret"}
buckets = {}


def hmac256(key, text):
    return hmac.new(key, text.encode(), hashlib.sha256).digest()


def canonical_query(raw):
    pairs = []
    for part in raw.split("&") if raw else []:
        name, _, value = part.partition("=")
        pairs.append((quote(unquote(name), safe="-_.~"), quote(unquote(value), safe="-_.~")))
    return "&".join("%s=%s" % pair for pair in sorted(pairs))


class Handler(_https.Handler):
    def error(self, code, name, message):
        self.reply(code, "<?xml version='1.0' encoding='UTF-8'?><Error><Code>%s</Code><Message>%s</Message></Error>"
                   % (name, escape(message)), "application/xml")

    def signature_ok(self, url, body):
        auth = self.headers.get("Authorization", "")
        if not auth.startswith("GOOG4-HMAC-SHA256 "):
            return False
        fields = dict(part.strip().split("=", 1) for part in auth[len("GOOG4-HMAC-SHA256 "):].split(","))
        key, day, region, service, _ = fields["Credential"].split("/")
        if key not in KEYS:
            return False
        signed = fields["SignedHeaders"].split(";")
        lines = "".join("%s:%s\n" % (h, " ".join((self.headers.get(h) or "").split())) for h in signed)
        date = self.headers.get("x-goog-date", "")
        scope = "/".join((day, region, service, "goog4_request"))
        signing = hmac256(("GOOG4" + KEYS[key]).encode(), day)
        for part in (region, service, "goog4_request"):
            signing = hmac256(signing, part)
        for payload in (self.headers.get("x-goog-content-sha256"), "UNSIGNED-PAYLOAD", hashlib.sha256(body).hexdigest()):
            if payload is None:
                continue
            canonical = "\n".join((self.command, url.path, canonical_query(url.query), lines, ";".join(signed), payload))
            text = "\n".join(("GOOG4-HMAC-SHA256", date, scope, hashlib.sha256(canonical.encode()).hexdigest()))
            if hmac.compare_digest(hmac.new(signing, text.encode(), hashlib.sha256).hexdigest(), fields["Signature"]):
                return True
        return False

    def handle_any(self):
        url = urlparse(self.path)
        body = self.read_body()
        if not self.signature_ok(url, body):
            return self.error(403, "SignatureDoesNotMatch", "The request signature we calculated does not match the signature you provided.")
        parts = unquote(url.path).lstrip("/").split("/", 1)
        bucket, key = parts[0], parts[1] if len(parts) > 1 else ""
        if not bucket:
            listing = "".join("<Bucket><Name>%s</Name><CreationDate>2024-01-01T00:00:00.000Z</CreationDate></Bucket>" % escape(b) for b in sorted(buckets))
            return self.reply(200, "<?xml version='1.0' encoding='UTF-8'?><ListAllMyBucketsResult><Buckets>%s</Buckets></ListAllMyBucketsResult>" % listing, "application/xml")
        if not key:
            if self.command == "PUT":
                if bucket in buckets:
                    return self.error(409, "BucketAlreadyOwnedByYou", "Your previous request to create the named bucket succeeded and you already own it.")
                buckets[bucket] = {}
                return self.reply(200)
            if bucket not in buckets:
                return self.error(404, "NoSuchBucket", "The specified bucket does not exist.")
            if self.command == "DELETE":
                if buckets[bucket]:
                    return self.error(409, "BucketNotEmpty", "The bucket you tried to delete is not empty.")
                del buckets[bucket]
                return self.reply(204)
            prefix = dict(p.split("=", 1) if "=" in p else (p, "") for p in url.query.split("&") if p).get("prefix", "")
            prefix = unquote(prefix)
            contents = "".join(
                "<Contents><Key>%s</Key><LastModified>%s</LastModified><ETag>\"%s\"</ETag><Size>%d</Size><StorageClass>STANDARD</StorageClass></Contents>"
                % (escape(k), time.strftime("%Y-%m-%dT%H:%M:%S.000Z", time.gmtime(o[1])), hashlib.md5(o[0]).hexdigest(), len(o[0]))
                for k, o in sorted(buckets[bucket].items()) if k.startswith(prefix))
            return self.reply(200, "<?xml version='1.0' encoding='UTF-8'?><ListBucketResult><Name>%s</Name><Prefix>%s</Prefix><IsTruncated>false</IsTruncated>%s</ListBucketResult>"
                              % (escape(bucket), escape(prefix), contents), "application/xml")
        if bucket not in buckets:
            return self.error(404, "NoSuchBucket", "The specified bucket does not exist.")
        objects = buckets[bucket]
        if self.command == "PUT":
            objects[key] = (body, time.time())
            return self.reply(200, b"", headers={"ETag": "\"%s\"" % hashlib.md5(body).hexdigest()})
        if key not in objects:
            return self.error(404, "NoSuchKey", "The specified key does not exist.")
        if self.command == "DELETE":
            del objects[key]
            return self.reply(204)
        data, stamp = objects[key]
        return self.reply(200, data, "application/octet-stream", {"ETag": "\"%s\"" % hashlib.md5(data).hexdigest(),
                                                                  "Last-Modified": formatdate(stamp, usegmt=True)})

    do_GET = do_PUT = do_POST = do_DELETE = do_HEAD = handle_any


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
