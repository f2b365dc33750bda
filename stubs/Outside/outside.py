#!/usr/bin/env python3
"""Stand-in for quaveria's two outside servers, the SMS gateway and the WeChat API, so the site can run
and be tested without the internet.  Standard library only; listens on 127.0.0.1:8091.

  POST /sms                                    records the body, answers {"Code":"OK","Message":"OK"}
  GET  /cgi-bin/token?grant_type=client_credential&appid=..&secret=..
                                               answers {"access_token":"<new token>","expires_in":7200}
  POST /cgi-bin/message/template/send?access_token=..
                                               {"errcode":0,"errmsg":"ok","msgid":N} for a token issued here,
                                               else {"errcode":40001,...}
  GET  /received                               JSON list of every request received: path, query, body
"""
import json
import secrets
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

HOST, PORT = "127.0.0.1", 8091

lock = threading.Lock()
received = []   # {"method", "path", "query", "body"} of every request except GET /received
tokens = set()  # access tokens issued by /cgi-bin/token
next_msgid = [1]


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        self.handle_request("GET")

    def do_POST(self):
        self.handle_request("POST")

    def handle_request(self, method):
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        length = int(self.headers.get("Content-Length") or 0)
        body = self.rfile.read(length).decode("utf-8", "replace") if length else ""

        if method == "GET" and url.path == "/received":
            with lock:
                return self.reply(200, list(received))

        with lock:
            received.append({"method": method, "path": url.path, "query": query, "body": body})

            if method == "POST" and url.path == "/sms":
                return self.reply(200, {"Code": "OK", "Message": "OK"})

            if method == "GET" and url.path == "/cgi-bin/token":
                if query.get("grant_type") != "client_credential" or not query.get("appid") or not query.get("secret"):
                    return self.reply(200, {"errcode": 40013, "errmsg": "invalid appid"})
                token = secrets.token_hex(32)
                tokens.add(token)
                return self.reply(200, {"access_token": token, "expires_in": 7200})

            if method == "POST" and url.path == "/cgi-bin/message/template/send":
                if query.get("access_token") not in tokens:
                    return self.reply(200, {"errcode": 40001, "errmsg": "invalid credential, access_token is invalid or not latest"})
                msgid = next_msgid[0]
                next_msgid[0] += 1
                return self.reply(200, {"errcode": 0, "errmsg": "ok", "msgid": msgid})

        self.reply(404, {"errcode": 404, "errmsg": "not found"})

    def reply(self, status, obj):
        data = json.dumps(obj, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, fmt, *args):
        pass


if __name__ == "__main__":
    server = ThreadingHTTPServer((HOST, PORT), Handler)
    print("outside stand-in (SMS + WeChat) listening on http://%s:%d" % (HOST, PORT), flush=True)
    server.serve_forever()
