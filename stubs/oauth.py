#!/usr/bin/python3
"""Plain stand-in for the OAuth 2.0 sign-in provider (a sign-in service is not rebuilt here).

    /usr/bin/python3 stubs/oauth.py PORT APPID APPSECRET users.json

users.json: [{"loginid":"t001","username":"…","roleid":"teacher","useremail":"…","userpic":"…","usertel":"…"}]
GET  /oauth/authorize?appid=&redirect_uri=&state=  -> 302 to redirect_uri?code=CODE&state=STATE (signs in the first user)
POST /oauth/token {appid, appsecret, code, grant_type, redirect_uri} -> {"errcode":0,"access_token":…} (a code is good once)
GET  /oauth/token?appid=&appsecret=                -> {"errcode":0,"access_token":…,"expires_in":7200} (the app's token)
GET  /oauth/userinfo?access_token=                 -> {"errcode":0,"loginid":…} for a token it issued
Anything else: {"errcode":non-zero,"errmsg":…}.
"""
import json
import sys
import uuid
from urllib.parse import parse_qs, urlencode, urlsplit

from standin import JsonHandler, serve

PORT, APPID, APPSECRET = sys.argv[1], sys.argv[2], sys.argv[3]
with open(sys.argv[4], encoding="utf-8") as f:
    USERS = json.load(f)
CODES, TOKENS = {}, {}


def error(errcode, errmsg):
    return {"errcode": errcode, "errmsg": errmsg}


class Handler(JsonHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query).items()}
        if url.path == "/oauth/authorize":
            if q.get("appid") != APPID or not q.get("redirect_uri"):
                return self.answer(200, error(40013, "invalid appid or redirect_uri"))
            code = uuid.uuid4().hex
            CODES[code] = USERS[0]
            back = q["redirect_uri"] + ("&" if "?" in q["redirect_uri"] else "?") + urlencode({"code": code, "state": q.get("state", "")})
            return self.answer(302, {}, [("Location", back)])
        if url.path == "/oauth/token":
            if (q.get("appid"), q.get("appsecret")) != (APPID, APPSECRET):
                return self.answer(200, error(40001, "invalid appid or appsecret"))
            return self.answer(200, {"errcode": 0, "access_token": uuid.uuid4().hex, "expires_in": 7200})
        if url.path == "/oauth/userinfo":
            user = TOKENS.get(q.get("access_token"))
            if user is None:
                return self.answer(200, error(40014, "invalid access_token"))
            return self.answer(200, {"errcode": 0, **user})
        self.answer(404, error(404, "not found"))

    def do_POST(self):
        if urlsplit(self.path).path != "/oauth/token":
            return self.answer(404, error(404, "not found"))
        req = json.loads(self.body() or b"{}")
        if (req.get("appid"), req.get("appsecret")) != (APPID, APPSECRET):
            return self.answer(200, error(40001, "invalid appid or appsecret"))
        user = CODES.pop(req.get("code"), None)
        if user is None:
            return self.answer(200, error(40029, "invalid code"))
        token = uuid.uuid4().hex
        TOKENS[token] = user
        self.answer(200, {"errcode": 0, "access_token": token, "expires_in": 7200})


if __name__ == "__main__":
    serve(Handler, PORT)
