#!/usr/bin/env python3
"""Stand-in for the sign-in server that the Login dialog talks to (http://localhost:8079).

Not the real service: it answers POST /login and GET /getUserPrograms/{id} from the
accounts in accounts.json beside this file. Python 3 standard library only."""
import json
import os
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "accounts.json"), encoding="utf-8") as f:
    ACCOUNTS = {a["ID"]: a for a in json.load(f)}


class Handler(BaseHTTPRequestHandler):
    def send_json(self, status, body):
        data = json.dumps(body, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        if self.path != "/login":
            return self.send_json(404, {"error": "없는 주소입니다."})
        try:
            body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        except ValueError:
            return self.send_json(400, {"error": "요청 형식이 올바르지 않습니다."})
        account = ACCOUNTS.get(body.get("ID"))
        if account is None:
            return self.send_json(400, {"error": "존재하지 않는 ID입니다."})
        if body.get("Password") != account["Password"]:
            return self.send_json(401, {"error": "비밀번호가 올바르지 않습니다."})
        self.send_json(200, {"success": True, "message": "로그인 성공", "userType": account["userType"],
                             "name": account["name"], "id": account["ID"]})

    def do_GET(self):
        prefix = "/getUserPrograms/"
        account = ACCOUNTS.get(unquote(self.path[len(prefix):])) if self.path.startswith(prefix) else None
        if account is None:
            return self.send_json(404, {"error": "사용자를 찾을 수 없습니다."})
        self.send_json(200, {"programs": account["programs"]})


if __name__ == "__main__":
    ThreadingHTTPServer(("localhost", 8079), Handler).serve_forever()
