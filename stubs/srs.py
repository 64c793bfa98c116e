#!/usr/bin/python3
"""Stand-in for SRS's HTTP API (SRS is not packaged here): streams and their clients held in memory,
loaded from a JSON file.

    /usr/bin/python3 stubs/srs.py PORT streams.json

streams.json: {"streams":[{"id":"vid-1","name":"room1","app":"live","clients":[
    {"id":"p1","publish":true},            a publisher
    {"id":"p2","publish":true,"active":false},  a publisher whose connection is gone
    {"id":"v1"}]}]}                         a viewer
GET /api/v1/streams, GET /api/v1/streams/{id} (404 unknown), GET /api/v1/clients?stream_id=ID,
DELETE /api/v1/clients/{id}.
"""
import json
import sys
import threading
from urllib.parse import parse_qs, urlsplit

from standin import JsonHandler, serve

with open(sys.argv[2], encoding="utf-8") as f:
    STREAMS = json.load(f)["streams"]
LOCK = threading.Lock()


def stream_json(s):
    publishers = [c for c in s["clients"] if c.get("publish") and c.get("active", True)]
    return {"id": s["id"], "name": s["name"], "app": s.get("app", "live"), "clients": len(s["clients"]),
            "publish": {"active": bool(publishers), "cid": publishers[0]["id"] if publishers else ""}}


def client_json(s, c):
    return {"id": c["id"], "stream": s["id"], "publish": bool(c.get("publish"))}


class Handler(JsonHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        parts = url.path.strip("/").split("/")
        with LOCK:
            if parts == ["api", "v1", "streams"]:
                return self.answer(200, {"code": 0, "streams": [stream_json(s) for s in STREAMS]})
            if parts[:3] == ["api", "v1", "streams"] and len(parts) == 4:
                found = [s for s in STREAMS if s["id"] == parts[3]]
                if not found:
                    return self.answer(404, {"code": 2048, "msg": "stream not found"})
                return self.answer(200, {"code": 0, "stream": stream_json(found[0])})
            if parts == ["api", "v1", "clients"]:
                wanted = parse_qs(url.query).get("stream_id")
                return self.answer(200, {"code": 0, "clients": [client_json(s, c) for s in STREAMS
                                                              if not wanted or s["id"] in wanted for c in s["clients"]]})
        self.answer(404, {"code": 404, "msg": "not found"})

    def do_DELETE(self):
        parts = urlsplit(self.path).path.strip("/").split("/")
        if parts[:3] == ["api", "v1", "clients"] and len(parts) == 4:
            with LOCK:
                for s in STREAMS:
                    kept = [c for c in s["clients"] if c["id"] != parts[3]]
                    if len(kept) != len(s["clients"]):
                        s["clients"] = kept
                        return self.answer(200, {"code": 0})
        self.answer(404, {"code": 2049, "msg": "client not found"})


if __name__ == "__main__":
    serve(Handler, sys.argv[1])
