#!/usr/bin/env python3
"""Stand-in for the cloud gateways that the licence daemon nodedV2 (017, src/AWS) reports to; it is
not that service, only a plain local replacement so that the daemon's code can run.

HTTP on 127.0.0.1, JSON in and out, everything in memory. The paths are the ones that
nodedV2.exe.config names (AlfredGateway, AssetLookupGateway, AwsAssetsGateway, AwsDSSGateway):
  GET  /time    {"success":"true","epoch":ms since 1970 by this machine's clock}
  POST /lookup  {"id":"code1,code2"}  {"success":"true","assets":[{"id":code,"companyName",
                "oracleCustomerId","ownerEmail","errorMessage"}]}, one entry per activation code, taken
                from the assets registered so far and the licences pushed for them (errorMessage when
                no asset holds the code)
  POST /assets  a registration {"id","ownerEmails","companyName","oracleCustomerId",...}
                {"id","version","isPendingRegistration"}: an asset id given back before updates that
                asset, any other id registers a new asset under a new id; pending while it has no owner
  POST /dss     floating use or installed licences {"assetId","timestamp","licenses"}  {"success":"true"}
  GET  /calls   every call received so far, in order: [{"method","path","apiKey","body"}], the body as sent
It answers the same when it is the proxy that licenseserver.settings names (absolute URLs).
Prints "listening on 127.0.0.1:PORT" when ready; logs each request on stderr.
Usage: aws_gateway.py [--port N]   (default 8891; 0 picks a free port)
"""
import argparse, json, sys, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse

lock = threading.Lock()
calls = []    # {"method","path","apiKey","body"}
assets = {}   # asset id -> the registration as sent, owner e-mails merged, plus "version"
pushes = []   # bodies posted to /dss


def lookup(code):
    # The newest installed-licences push that names the code tells its asset and owner.
    for push in reversed(pushes):
        for lic in push.get("licenses") or []:
            asset = assets.get(push.get("assetId"))
            if lic.get("activationCode") == code and asset is not None:
                owner = lic.get("owner") or ""
                emails = asset.get("ownerEmails") or []
                return {"id": code, "companyName": asset.get("companyName") or "",
                        "oracleCustomerId": asset.get("oracleCustomerId") or "",
                        "ownerEmail": owner if "@" in owner else (emails[0] if emails else ""), "errorMessage": ""}
    return {"id": code, "companyName": "", "oracleCustomerId": "", "ownerEmail": "",
            "errorMessage": "no registered asset holds " + code}


def register(reg):
    asset = assets.get(reg.get("id"))
    if asset is None:
        asset_id = "asset-%d" % (len(assets) + 1)
        asset = assets[asset_id] = {"version": 0, "ownerEmails": []}
    else:
        asset_id = reg["id"]
    emails = asset["ownerEmails"] + [e for e in reg.get("ownerEmails") or [] if e not in asset["ownerEmails"]]
    asset.update({k: v for k, v in reg.items() if v}, id=asset_id, ownerEmails=emails, version=asset["version"] + 1)
    return {"id": asset_id, "version": asset["version"], "isPendingRegistration": not emails}


class Handler(BaseHTTPRequestHandler):
    def reply(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        self.path = urlparse(self.path).path   # as a proxy too: "GET http://host/time"
        with lock:
            if self.path == "/calls":
                return self.reply(200, calls)
            if self.path != "/time":
                return self.reply(404, {"success": "false"})
            calls.append({"method": "GET", "path": self.path, "apiKey": self.headers.get("x-api-key"), "body": ""})
            self.reply(200, {"success": "true", "epoch": int(time.time() * 1000)})

    def do_POST(self):
        self.path = urlparse(self.path).path
        text = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8")
        with lock:
            calls.append({"method": "POST", "path": self.path, "apiKey": self.headers.get("x-api-key"), "body": text})
            try:
                body = json.loads(text)
            except ValueError:
                return self.reply(400, {"success": "false"})
            if self.path == "/lookup":
                codes = [c for c in (body.get("id") or "").split(",") if c]
                self.reply(200, {"success": "true", "assets": [lookup(c) for c in codes]})
            elif self.path == "/assets":
                self.reply(200, register(body))
            elif self.path == "/dss":
                pushes.append(body)
                self.reply(200, {"success": "true"})
            else:
                self.reply(404, {"success": "false"})


def main():
    parser = argparse.ArgumentParser(description="Local stand-in for nodedV2's cloud gateways.")
    parser.add_argument("--port", type=int, default=8891)
    server = ThreadingHTTPServer(("127.0.0.1", parser.parse_args().port), Handler)
    print("listening on 127.0.0.1:%d" % server.server_address[1], flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    sys.exit(main())
