"""Small stand-in for the UpdaterTool update server (catalogue, downloads,
software counter, sign-in/subscription service, trial records, storage sync,
self-update version, renewal page), used for local runs and tests.

Usage: python3 stubs/server.py [--port 8765] [--data DIR] [--installer PATH]
Binds 127.0.0.1 only. Data files are re-read on every request.
"""
import argparse, json, os
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs, unquote

here = os.path.dirname(os.path.abspath(__file__))
ap = argparse.ArgumentParser()
ap.add_argument("--port", type=int, default=8765)
ap.add_argument("--data", default=os.path.join(here, "data"))
ap.add_argument("--installer", default=os.path.join(here, "bin", "Setup.exe"))
args = ap.parse_args()
counts, trials, docs = {}, {}, {}


def load(name):
    with open(os.path.join(args.data, name), encoding="utf-8") as f:
        return json.load(f)


def known(name):
    names = {load("version.json").get("filename")}
    for a in load("apps.json"):
        names.add(a["filename"].split("fl=", 1)[-1].rsplit("/", 1)[-1])
        if a.get("alt_path"):
            names.add(a["alt_path"].rsplit("/", 1)[-1])
    return name in names


class H(BaseHTTPRequestHandler):
    def log_message(self, *a):
        pass

    def send(self, body, ctype="application/json", code=200, extra=()):
        if not isinstance(body, (bytes, str)):
            body = json.dumps(body)
        if isinstance(body, str):
            body = body.encode()
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        for k, v in extra:
            self.send_header(k, v)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def file(self, name, disp):
        if not name or not known(name):
            return self.send("Not found", "text/plain", 404)
        with open(args.installer, "rb") as f:
            data = f.read()
        extra = [("Content-Disposition", "attachment; filename=" + name)] if disp else []
        self.send(data, "application/octet-stream", extra=extra)

    def route(self, body=None):
        u = urlsplit(self.path)
        p, q = u.path.rstrip("/"), parse_qs(u.query)
        if body is not None:
            f = {k: v[0] for k, v in parse_qs(body.decode("utf-8", "replace")).items()}
        host = "http://" + self.headers.get("Host", "127.0.0.1:%d" % args.port) + "/"
        page = "<html><body><h1>%s</h1></body></html>"
        if body is None:
            if p == "":
                return self.send("OK", "text/plain")
            if p == "/updater/api/apps":
                return self.send([{
                    "id": int(a["id"]), "name": a["name"], "version": a["version"],
                    "bits": a["bits"], "filename": a["filename"],
                    "alt_filelink": host + a["alt_path"] if a.get("alt_path") else "",
                    "modifiers": a.get("modifiers", "")} for a in load("apps.json")])
            if p == "/updater/fl":
                return self.file(q.get("fl", [""])[0], True)
            if p.startswith("/files/"):
                return self.file(unquote(p[7:]), False)
            if p == "/updater/api/softwareCounter":
                if "data" in q:
                    for n in json.loads(q["data"][0]).get("updates", []):
                        counts[n] = counts.get(n, 0) + 1
                return self.send(counts)
            if p == "/updater/api/trial":
                return self.send(list(trials))
            if p == "/updater/api/storage":
                d = docs.get(q.get("username", [""])[0])
                return self.send(d, "text/xml") if d is not None else self.send("Not found", "text/plain", 404)
            if p == "/updater/api/version":
                v = load("version.json")
                return self.send({"version": v["version"], "filename": v["filename"]})
            if p == "/updater/renew":
                return self.send(page % "Renew your subscription", "text/html")
            if p == "/updater/support":
                return self.send(page % "Support", "text/html")
        else:
            if p == "/updater/api/login":
                r = {"result": "FailWrongUsernameOrPassword", "message": "", "url": "", "url_text": "", "end_date": ""}
                for a in load("accounts.json"):
                    if a["username"] == f.get("username") and a["password"] == f.get("password"):
                        if a.get("banned"):
                            r.update(result="Banned", message=a.get("message", ""),
                                     url=host + a["url"] if a.get("url") else "",
                                     url_text=a.get("url_text", ""))
                        else:
                            r.update(result="FailAccountExpired", end_date=a.get("subscription_end", ""))
                        break
                return self.send(r)
            if p == "/updater/api/trial":
                trials[f.get("username", "")] = f.get("pk", "")
                return self.send(list(trials))
            if p == "/updater/api/storage":
                u = q.get("username", [""])[0]
                docs[u] = body.decode("utf-8", "replace")
                return self.send(docs[u], "text/xml")
        self.send("Not found", "text/plain", 404)

    def run(self, body=None):
        try:
            self.route(body)
        except (ValueError, KeyError, AttributeError):
            self.send("Bad request", "text/plain", 400)

    def do_GET(self):
        self.run()

    def do_POST(self):
        self.run(self.rfile.read(int(self.headers.get("Content-Length") or 0)))


ThreadingHTTPServer(("127.0.0.1", args.port), H).serve_forever()
