#!/usr/bin/env python3
"""Stand-in for a Peppol SMP (Service Metadata Publisher), the REST server that
ServiceMetadataLookup (wrapper SessionWrapper) queries. Python standard library only; it is not
part of the library build.

It keeps what is uploaded, in memory:
  PUT /{participant}                      registers the participant's service group
  PUT /{participant}/services/{document}  stores the (Signed)ServiceMetadata document as sent
  GET /{participant}                      the ServiceGroup: one ServiceMetadataReference for each
                                          document stored for the participant
  GET /{participant}/services/{document}  the stored metadata document
  DELETE on either path removes it.
Identifiers are "scheme::value", percent-encoded in the path. Unknown paths get 404.

Usage: smp.py PORT (0 picks a free port); it serves on 127.0.0.1 and prints "PORT <n>" first.
"""
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import quote, unquote
from xml.sax.saxutils import escape

groups = set()
services = {}
lock = threading.Lock()


def split_path(path):
    parts = [unquote(p) for p in path.split('?')[0].strip('/').split('/')]
    if len(parts) == 1 and parts[0]:
        return parts[0], None
    if len(parts) == 3 and parts[1] == 'services':
        return parts[0], parts[2]
    return None, None


def service_group(host, participant):
    scheme, _, value = participant.partition('::')
    refs = ''.join(
        '<ServiceMetadataReference href="%s"/>' % escape(
            'http://%s/%s/services/%s' % (host, quote(participant, safe=''), quote(document, safe='')), {'"': '&quot;'})
        for (owner, document) in sorted(services) if owner == participant)
    return ('<?xml version="1.0" encoding="UTF-8"?>'
            '<ServiceGroup xmlns="http://busdox.org/serviceMetadata/publishing/1.0/" '
            'xmlns:id="http://busdox.org/transport/identifiers/1.0/">'
            '<id:ParticipantIdentifier scheme="%s">%s</id:ParticipantIdentifier>'
            '<ServiceMetadataReferenceCollection>%s</ServiceMetadataReferenceCollection>'
            '</ServiceGroup>' % (escape(scheme, {'"': '&quot;'}), escape(value), refs)).encode('utf-8')


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def answer(self, status, body=b''):
        self.send_response(status)
        self.send_header('Content-Type', 'text/xml; charset=utf-8')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        participant, document = split_path(self.path)
        with lock:
            if participant is None or participant not in groups:
                return self.answer(404)
            if document is None:
                return self.answer(200, service_group(self.headers.get('Host'), participant))
            body = services.get((participant, document))
        self.answer(200, body) if body is not None else self.answer(404)

    def do_PUT(self):
        participant, document = split_path(self.path)
        body = self.rfile.read(int(self.headers.get('Content-Length') or 0))
        with lock:
            if participant is None or (document is not None and participant not in groups):
                return self.answer(404)
            if document is None:
                groups.add(participant)
            else:
                services[(participant, document)] = body
        self.answer(200)

    def do_DELETE(self):
        participant, document = split_path(self.path)
        with lock:
            if document is None and participant in groups:
                groups.discard(participant)
                for key in [k for k in services if k[0] == participant]:
                    del services[key]
            elif services.pop((participant, document), None) is None:
                return self.answer(404)
        self.answer(200)

    def log_message(self, format, *args):
        pass


if __name__ == '__main__':
    server = ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1]) if len(sys.argv) > 1 else 0), Handler)
    print('PORT %d' % server.server_address[1], flush=True)
    server.serve_forever()
