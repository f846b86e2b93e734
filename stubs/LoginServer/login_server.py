#!/usr/bin/env python3
"""Stand-in for the sign-in server that 014 LoginApi calls; it is not that service, only a plain
local replacement so that the library's code can run.

HTTPS on 127.0.0.1 with a self-signed certificate made at start with openssl. Users live in memory
(--user email:password, repeatable). It answers both paths of the library:

  UM path (registry HKLM "Software\\Ixlevik Communications\\Ixlevik UM", value Address = host:port)
    PUT /api/v1/auth      {"username","password","type","resource"}  200 {"apiKey"} | 401 text
    PUT /api/v1/password  {"username","old","new"}                    204 | 401 text
  AuthUtils path (https://auth-server.example/v1/; the run maps that name to 127.0.0.1, port 443)
    GET /v1/epoch                                       {"epoch"}
    PUT /v1/auth      {"email","password",...}          {"success":true,"token"}
    GET /v1/user?email=E  (Authorization: Bearer token) {"success":true,"firstName","lastName","company","apiKey"}
    PUT /v1/password  {"email","oldPassword","newPassword"}  {"success":true,"message"}
    PUT /v1/forgot    {"email"}                         {"success":true,"message"}
  A refused call on the AuthUtils path answers {"success":false,"friendlyErrorMessage"}.

Prints "listening on 127.0.0.1:PORT sha1 THUMBPRINT" when ready; logs each request on stderr.
Usage: login_server.py [--port N] [--user email:password ...]   (--port 0 picks a free port)
"""
import argparse, hashlib, json, os, secrets, ssl, subprocess, sys, tempfile, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

users = {}     # email -> {"password", "apiKey"}
sessions = {}  # token -> email


class Handler(BaseHTTPRequestHandler):
    def reply(self, status, body=None):
        data = b"" if body is None else (body if isinstance(body, bytes) else json.dumps(body).encode())
        self.send_response(status)
        self.send_header("Content-Type", "application/json" if isinstance(body, dict) else "text/plain")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def refuse(self, message):
        self.reply(200, {"success": False, "friendlyErrorMessage": message, "errorMessage": message})

    def known(self, email, password):
        return email in users and users[email]["password"] == password

    def do_GET(self):
        url = urlparse(self.path)
        if url.path == "/v1/epoch":
            return self.reply(200, {"epoch": str(int(time.time()))})
        if url.path == "/v1/user":
            email = parse_qs(url.query).get("email", [""])[0]
            token = self.headers.get("Authorization", "").replace("Bearer ", "", 1)
            if sessions.get(token) != email:
                return self.reply(401, b"Not signed in")
            name = email.split("@")[0]
            return self.reply(200, {"success": True, "firstName": name, "lastName": "", "company": "",
                                    "apiKey": users[email]["apiKey"]})
        self.reply(404, b"Not found")

    def do_PUT(self):
        try:
            body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        except ValueError:
            return self.reply(400, b"Bad JSON")
        path = urlparse(self.path).path
        if path == "/api/v1/auth":
            if not self.known(body.get("username"), body.get("password")):
                return self.reply(401, b"Invalid username or password")
            return self.reply(200, {"apiKey": users[body["username"]]["apiKey"]})
        if path == "/api/v1/password":
            if not self.known(body.get("username"), body.get("old")):
                return self.reply(401, b"Invalid username or password")
            users[body["username"]]["password"] = body.get("new")
            return self.reply(204)
        if path == "/v1/auth":
            if not self.known(body.get("email"), body.get("password")):
                return self.refuse("Invalid e-mail or password.")
            token = secrets.token_hex(16)
            sessions[token] = body["email"]
            return self.reply(200, {"success": True, "token": token})
        if path == "/v1/password":
            if not self.known(body.get("email"), body.get("oldPassword")):
                return self.refuse("Invalid e-mail or password.")
            users[body["email"]]["password"] = body.get("newPassword")
            return self.reply(200, {"success": True, "message": "Your password was changed."})
        if path == "/v1/forgot":
            if body.get("email") not in users:
                return self.refuse("No account uses this e-mail.")
            return self.reply(200, {"success": True, "message": "A reset link was sent to " + body["email"] + "."})
        self.reply(404, b"Not found")


def main():
    parser = argparse.ArgumentParser(description="Stand-in sign-in server for 014 LoginApi")
    parser.add_argument("--port", type=int, default=8443)
    parser.add_argument("--user", action="append", default=[], help="email:password")
    args = parser.parse_args()
    for user in args.user:
        email, password = user.split(":", 1)
        users[email] = {"password": password, "apiKey": secrets.token_hex(16)}

    with tempfile.TemporaryDirectory() as folder:
        cert, key = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "2",
                        "-keyout", key, "-out", cert, "-subj", "/CN=auth-server.example",
                        "-addext", "subjectAltName=DNS:auth-server.example,DNS:localhost,IP:127.0.0.1"],
                       check=True, capture_output=True)
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(cert, key)
        with open(cert) as f:
            thumbprint = hashlib.sha1(ssl.PEM_cert_to_DER_cert(f.read())).hexdigest().upper()

    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print("listening on 127.0.0.1:%d sha1 %s" % (server.server_address[1], thumbprint), flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
