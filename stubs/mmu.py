#!/usr/bin/python3
"""Stand-in for the platform (MMU): takes the headcount reports.

    /usr/bin/python3 stubs/mmu.py PORT TOKEN RECORDS.jsonl

POST /api/kother/roomhcadd?token=TOKEN with a JSON list of records: each is appended as one line to
RECORDS.jsonl; another token -> 401 and nothing kept.
"""
import json
import sys
from urllib.parse import parse_qs, urlsplit

from standin import JsonHandler, serve

PORT, TOKEN, RECORDS = int(sys.argv[1]), sys.argv[2], sys.argv[3]


class Handler(JsonHandler):
    def do_POST(self):
        url = urlsplit(self.path)
        if url.path != "/api/kother/roomhcadd":
            return self.answer(404, {"result": -1, "msg": "not found"})
        if parse_qs(url.query).get("token") != [TOKEN]:
            return self.answer(401, {"result": -1, "msg": "token refused"})
        records = json.loads(self.body())
        with open(RECORDS, "a", encoding="utf-8") as f:
            for record in records:
                f.write(json.dumps(record, ensure_ascii=False) + "\n")
        self.answer(200, {"result": 0, "msg": "ok"})


if __name__ == "__main__":
    serve(Handler, PORT)
