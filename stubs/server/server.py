#!/usr/bin/env python3
"""Stand-in for the two file-transfer services the ObvoRia client talks to, which can't be had.

Written from the client's own code (007_ObvoRia): the Courier transfer service (psalt, salt, login,
profile, upload, signature, the block PUT target and status.cgi), the send host's login.cgi and
checkin.cgi, and the YSI API v2 (auth, items, upload, download, user). Users and passwords are
given at start; salts, sessions, transfers, items and files are what the calls make. Stored files
are kept in --store for checking.

Replies are one "key=value" per line (JSON for the send host), errors carry "error" (a number) and
"status" (its text). Every HTTP listener serves every path.
"""
import argparse
import base64
import hashlib
import hmac
import json
import os
import secrets
import ssl
import sys
import threading
import time
from datetime import datetime, timedelta, timezone
from email.utils import parsedate_to_datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

FORM_TYPE = "application/x-www-form-urlencoded; charset=utf-8"
MAX_SALT = 64  # the client hashes salts of at most 64 UTF-8 bytes


def b64np(data):
    """Base64 without the '=' padding, as the client's MakeHashString."""
    return base64.b64encode(data).decode().rstrip("=")


def salted(salt, value):
    """SHA-256 of the UTF-8 salt followed by the UTF-8 value, as the client's QJSha256HashBytes."""
    return hashlib.sha256(salt.encode() + value.encode()).digest()


def new_salt():
    salt = secrets.token_hex(16)
    assert len(salt.encode()) <= MAX_SALT
    return salt


class State:
    def __init__(self, args):
        self.lock = threading.RLock()
        self.args = args
        self.users = {}  # email -> {password, name, psalt}
        for spec in args.user:
            email, password, *name = spec.split(":", 2)
            self.users[email] = {"password": password, "name": name[0] if name else email, "psalt": new_salt()}
        self.pending = {}  # session id -> (email, temporary salt)
        self.sessions = {}  # wzcsid cookie -> {email, uses}
        self.transfers = {}  # storage id -> transfer
        self.puts = {}  # put token -> (storage id, md5)
        self.zs_sessions = {}  # zssid -> email
        self.tokens = {}  # YSI token -> {email, guest}
        self.items = {}  # YSI item id -> item
        self.downloads = {}  # one-time download path -> (item id, offset)
        os.makedirs(args.store, exist_ok=True)

    def account_hash(self, email):
        user = self.users[email]
        return salted(user["psalt"], user["password"])

    def path(self, name):
        return os.path.join(self.args.store, name)


class Reply(Exception):
    def __init__(self, code, fields=None, body=None, headers=None, content_type="text/plain; charset=utf-8"):
        self.code, self.fields, self.body, self.headers, self.content_type = code, fields or {}, body, headers or [], content_type


def error(number, text, http=200):
    return Reply(http, {"error": str(number), "status": text})


class Handler(BaseHTTPRequestHandler):
    state = None

    def log_message(self, fmt, *args):
        if self.state.args.verbose:
            sys.stderr.write("%s %s\n" % (self.address_string(), fmt % args))

    # ---- plumbing ----
    def handle_any(self):
        url = urlsplit(self.path)
        self.query = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        length = int(self.headers.get("Content-Length") or 0)
        self.body = self.rfile.read(length) if length else b""
        self.form = {}
        self.form_list = []
        if (self.headers.get("Content-Type") or "").startswith("application/x-www-form-urlencoded"):
            pairs = parse_qs(self.body.decode("utf-8"), keep_blank_values=True)
            self.form = {k: v[0] for k, v in pairs.items()}
            self.form_list = pairs
        parts = [p for p in url.path.split("/") if p]
        try:
            with self.state.lock:
                route(self, parts)
            raise error(404, "no such path", 404)
        except Reply as r:
            body = r.body
            if body is None:
                if r.content_type.startswith("application/json"):
                    body = json.dumps(r.fields).encode()
                else:
                    body = "".join("%s=%s\n" % kv for kv in r.fields.items()).encode()
            try:
                self.send_response(r.code)
                self.send_header("Content-Type", r.content_type)
                self.send_header("Content-Length", str(len(body)))
                for k, v in r.headers:
                    self.send_header(k, v)
                self.end_headers()
                self.wfile.write(body)
            except (BrokenPipeError, ConnectionResetError):
                pass  # the client gave up on the request, as a cancelled transfer does

    do_GET = do_POST = do_PUT = handle_any

    def cookie(self, name):
        for part in (self.headers.get("Cookie") or "").split(";"):
            k, _, v = part.strip().partition("=")
            if k == name:
                return v
        return ""

    def host_url(self):
        scheme = "https" if isinstance(self.connection, ssl.SSLSocket) else "http"
        return "%s://%s" % (scheme, self.headers.get("Host"))


def route(h, parts):
    if parts == ["status.cgi"]:
        courier_status(h)
    if parts[:1] == ["courier"] and len(parts) >= 2:
        courier(h, parts[1], parts[2:])
    if parts[:1] == ["cgi-bin"] and len(parts) == 2:
        send_host(h, parts[1])
    if parts[:1] == ["v2"]:
        ysi(h, parts[1:])
    if parts[:1] == ["upload"] and len(parts) == 2:
        ysi_upload(h, parts[1])
    if parts[:1] == ["file"] and parts[1:2] == ["download"] and len(parts) == 3:
        ysi_download(h, parts[2])
    if parts[:1] == ["dl"] and len(parts) == 3:
        ysi_fetch(h, "/".join(parts))


# ---------------------------------------------------------------- Courier
def courier_status(h):
    st = h.state
    raise Reply(200, {"status": "ok", "baseurl": st.args.base_url, "users": str(len(st.users)),
                      "transfers": str(len(st.transfers))})


def courier(h, op, rest):
    st = h.state
    if op in ("psalt", "salt"):
        email = h.form.get("emailaddr", "")
        if email not in st.users:
            raise error(404, "unknown user")
        sid, salt = secrets.token_hex(8), new_salt()
        st.pending[sid] = (email, salt)
        fields = {"salt": salt, "session_id": sid}
        if op == "psalt":
            fields["psalt"] = st.users[email]["psalt"]
        raise Reply(200, fields)
    if op == "login":
        pending = st.pending.pop(h.form.get("session_id", ""), None)
        if pending is None:
            raise error(404, "unknown session id")
        email, salt = pending
        expected = b64np(salted(salt, b64np(st.account_hash(email))))
        if not hmac.compare_digest(expected, h.form.get("password", "")):
            raise error(403, "login failed")
        cookie = secrets.token_hex(16)
        st.sessions[cookie] = {"email": email, "uses": 0}
        raise Reply(200, {"status": "ok"}, headers=[("Set-Cookie", "wzcsid=%s; Path=/" % cookie)])
    if op == "put" and len(rest) == 1 and h.command == "PUT":
        courier_put(h, rest[0])
    if op == "get" and len(rest) == 1 and rest[0] in st.transfers:
        t = st.transfers[rest[0]]
        if t["received"] < t["size"]:
            raise error(404, "not yet whole", 404)
        raise Reply(200, body=open(st.path(t["id"]), "rb").read(), content_type="application/octet-stream")

    # everything else runs inside a session
    session = st.sessions.get(h.cookie("wzcsid"))
    if session is None or (st.args.session_uses >= 0 and session["uses"] >= st.args.session_uses):
        raise error(451, "bad session")
    session["uses"] += 1
    email = session["email"]
    if op == "profile":
        mine = [t for t in st.transfers.values() if t["user"] == email]
        raise Reply(200, {"emailaddr": email, "name": st.users[email]["name"], "transfers": str(len(mine)),
                          "bytes": str(sum(t["received"] for t in mine))})
    if op == "upload":
        if "filename" in h.form and "storageid" not in h.form:
            init_upload(h, email)
        if "storageid" in h.form:
            reinit_upload(h, email)
        block_done(h, email)
    if op == "signature":
        t = transfer_by_upload(h.form.get("upload", ""), email)
        token = secrets.token_hex(12)
        st.puts[token] = (t["id"], h.form.get("md5", ""))
        raise Reply(200, {"target": "%s/courier/put/%s" % (h.host_url(), token)})
    raise error(404, "no such operation")


def next_block(t):
    return min(h_block(), t["size"] - t["received"])


def h_block():
    return Handler.state.args.block_size


def upload_reply(t):
    raise Reply(200, {"storageid": t["id"], "upload": t["upload"], "offset": str(t["received"]),
                      "blocksize": str(next_block(t)), "recipient_url": t["recipient_url"],
                      "sender_url": t["recipient_url"] + "?sender=1", "config_url": t["recipient_url"] + "?config=1"})


def init_upload(h, email):
    st = h.state
    try:
        size = int(h.form.get("filesize", ""))
    except ValueError:
        raise error(400, "bad filesize")
    sid = secrets.token_hex(6)
    t = {"id": sid, "user": email, "upload": secrets.token_hex(6), "name": h.form["filename"], "size": size,
         "received": 0, "recipient_url": "%s/courier/get/%s" % (h.host_url(), sid),
         "options": {k: v for k, v in h.form_list.items() if k not in ("filename", "filesize")}}
    st.transfers[sid] = t
    open(st.path(sid), "wb").close()
    save_meta(t)
    upload_reply(t)


def reinit_upload(h, email):
    t = h.state.transfers.get(h.form["storageid"])
    if t is None or t["user"] != email:
        raise error(404, "unknown storage id")
    upload_reply(t)


def block_done(h, email):
    t = transfer_by_upload(h.form.get("upload", ""), email)
    try:
        offset, size = int(h.form.get("offset", "")), int(h.form.get("blocksize", ""))
    except ValueError:
        raise error(400, "bad block")
    if offset + size != t["received"]:
        raise error(409, "block %d+%d was not received" % (offset, size))
    save_meta(t)
    raise Reply(200, {"upload": t["upload"], "offset": str(t["received"]), "blocksize": str(next_block(t))})


def transfer_by_upload(upload, email):
    for t in Handler.state.transfers.values():
        if t["upload"] == upload and t["user"] == email:
            return t
    raise error(404, "unknown upload")


def courier_put(h, token):
    st = h.state
    entry = st.puts.pop(token, None)
    if entry is None:
        raise error(404, "unknown target", 404)
    t = st.transfers[entry[0]]
    md5 = base64.b64encode(hashlib.md5(h.body).digest()).decode()
    if h.headers.get("Content-MD5") != entry[1] or md5 != entry[1]:
        raise error(400, "Content-MD5 does not match", 400)
    if len(h.body) != next_block(t):
        raise error(400, "block of %d bytes expected" % next_block(t), 400)
    with open(st.path(t["id"]), "r+b") as f:
        f.seek(t["received"])
        f.write(h.body)
    t["received"] += len(h.body)
    raise Reply(200, {"status": "stored"})


def save_meta(t):
    with open(Handler.state.path(t["id"] + ".json"), "w") as f:
        json.dump(t, f)


# ---------------------------------------------------------------- send host
def send_host(h, script):
    st = h.state
    if script == "login.cgi":
        email, password = h.form.get("addr", ""), h.form.get("pass", "")
        user = st.users.get(email)
        if h.form.get("provider") not in ("QuavoTor", "YSI") or user is None or user["password"] != password:
            raise Reply(200, {"success": "", "error": "401", "status": "invalid credentials"},
                        content_type="application/json")
        sid = secrets.token_hex(10)
        st.zs_sessions[sid] = email
        raise Reply(200, {"success": sid, "authtoken": secrets.token_hex(8), "addr": email, "name": user["name"],
                          "caste": "member", "servicefilesize": h_block() * 1024, "acctmaxfilesize": 2 ** 31,
                          "acctmaxattach": 50}, content_type="application/json")
    if script == "checkin.cgi":
        sid = h.cookie("zssid")
        email = st.zs_sessions.get(sid)
        if email is None:
            raise Reply(200, {"success": "", "error": "451", "status": "bad session"}, content_type="application/json")
        raise Reply(200, {"success": sid, "addr": email, "checkedin": True}, content_type="application/json")


# ---------------------------------------------------------------- YSI API v2
def check_signature(h):
    """The client's scheme: "YSI key:" + Base64(HMAC-SHA1(access key, method, "", content type, date,
    token, path))."""
    st = h.state
    date = h.query.get("date") or h.form.get("date") or h.headers.get("Date") or ""
    token = h.headers.get("Authorization") or ""
    ctype = "" if h.command == "GET" else FORM_TYPE
    path = urlsplit(h.path).path
    signed = "\n".join([h.command, "", ctype, date, token, path])
    mac = base64.b64encode(hmac.new(st.args.ysi_access_key.encode(), signed.encode(), hashlib.sha1).digest()).decode()
    if not hmac.compare_digest("YSI %s:%s" % (st.args.ysi_api_key, mac), h.headers.get("X-YSI-Signature") or ""):
        raise error(403, "bad signature", 403)
    try:
        age = abs((datetime.now(timezone.utc) - parsedate_to_datetime(date)).total_seconds())
    except (TypeError, ValueError):
        raise error(403, "bad date", 403)
    if age > 900:
        raise error(403, "stale date", 403)
    return token


def session_of(h, token):
    s = h.state.tokens.get(token)
    if s is None:
        raise error(401, "bad token", 401)
    return s


def iso(dt):
    return dt.strftime("%Y-%m-%dT%H:%M:%SZ")


def ysi(h, parts):
    st = h.state
    token = check_signature(h)
    q = h.query
    if parts == ["auth"] or parts == ["auth", "guest"]:
        email = q.get("email", "")
        guest = parts == ["auth", "guest"]
        if not email or (not guest and (email not in st.users or st.users[email]["password"] != q.get("password"))):
            raise error(401, "invalid credentials")
        new = secrets.token_hex(16)
        st.tokens[new] = {"email": email, "guest": guest, "name": q.get("fullname", "") if guest else st.users[email]["name"]}
        raise Reply(200, {"token": new, "email": email, "type": "guest" if guest else "member"})
    s = session_of(h, token)
    if parts == ["item", "send"] and h.command == "POST":
        item = secrets.token_hex(8)
        st.items[item] = {"id": item, "owner": s["email"], "recipients": h.form.get("recipients", ""),
                          "subject": h.form.get("subject", ""), "message": h.form.get("message", ""),
                          "files": h.form.get("files", ""), "password": h.form.get("password", ""),
                          "received": 0, "name": "", "committed": False, "expiration": ""}
        open(st.path("ysi-" + item), "wb").close()
        raise Reply(200, {"itemId": item, "uploadUrl": "%s/upload/%s" % (h.host_url(), item)})
    if parts == ["item", "status"]:
        item = item_by_upload_url(h, q.get("uploadURL", ""), s)
        status = "complete" if item["committed"] else "incomplete" if item["received"] else "none"
        raise Reply(200, {"status": status, "bytes": str(item["received"])})
    if parts[:2] == ["item", "commit"] and len(parts) == 3 and h.command == "POST":
        item = own_item(h, parts[2], s)
        item["committed"] = True
        item["expiration"] = iso(datetime.now(timezone.utc) + timedelta(days=7))
        raise Reply(200, {"p1": "%s/file/download/%s" % (h.host_url(), item["id"])})
    if parts[:2] == ["item", "expiration"] and len(parts) == 3 and h.command == "POST":
        item = own_item(h, parts[2], s)
        try:
            days = int(h.form.get("expiration", ""))
        except ValueError:
            raise error(400, "bad expiration")
        item["expiration"] = iso(datetime.now(timezone.utc) + timedelta(days=days))
        raise Reply(200, {"p1": item["expiration"]})
    if parts == ["item", "list"] or parts == ["item", "count"]:
        found = listed(st, s, q)
        fields = {"count": str(len(found))}
        if parts[1] == "list":
            page, length = int(q.get("page") or 1), int(q.get("pageLength") or 0)
            shown = found[(page - 1) * length:page * length] if length else found
            for n, item in enumerate(shown, 1):
                fields["item%d" % n] = item["id"]
                fields["name%d" % n] = item["name"]
                if q.get("includeFileInfo") == "true":
                    fields["size%d" % n] = str(item["received"])
        raise Reply(200, fields)
    if parts[:1] == ["item"] and len(parts) == 2:
        item = st.items.get(parts[1])
        if item is None or (item["owner"] != s["email"] and s["email"] not in recipients(item)):
            raise error(404, "unknown item")
        raise Reply(200, {"id": item["id"], "name": item["name"], "size": str(item["received"]),
                          "expiration": item["expiration"], "recipients": item["recipients"],
                          "downloadUrl": "%s/file/download/%s" % (h.host_url(), item["id"])})
    if parts == ["user"]:
        email = q.get("email", "")
        kinds = [t["guest"] for t in st.tokens.values() if t["email"] == email]
        if email in st.users:
            raise Reply(200, {"email": email, "name": st.users[email]["name"], "type": "member", "version": "2.0"})
        if kinds:
            raise Reply(200, {"email": email, "type": "guest", "version": "2.0"})
        raise error(404, "unknown user")
    raise error(404, "no such path", 404)


def recipients(item):
    return [r.strip() for r in item["recipients"].split(",") if r.strip()]


def own_item(h, item_id, s):
    item = h.state.items.get(item_id)
    if item is None or item["owner"] != s["email"]:
        raise error(404, "unknown item")
    return item


def item_by_upload_url(h, url, s):
    return own_item(h, urlsplit(url).path.rstrip("/").split("/")[-1], s)


def listed(st, s, q):
    now = iso(datetime.now(timezone.utc))
    kind = q.get("type", "sent")
    found = [i for i in st.items.values() if i["committed"] and
             (i["owner"] == s["email"] if kind == "sent" else s["email"] in recipients(i))]
    if q.get("filter") == "active":
        found = [i for i in found if i["expiration"] > now]
    if q.get("filter") == "expired":
        found = [i for i in found if i["expiration"] <= now]
    return sorted(found, key=lambda i: i["id"])


def ysi_upload(h, item_id):
    """The multipart body UploadFileYAction sends: file_id, offset, then the file."""
    s = session_of(h, check_signature(h))
    item = own_item(h, item_id, s)
    boundary = (h.headers.get("Content-Type") or "").partition("boundary=")[2]
    fields, data, name = {}, None, ""
    for part in h.body.split(b"--" + boundary.encode())[1:-1]:
        head, _, content = part[2:].partition(b"\r\n\r\n")
        content = content[:-2]
        disposition = head.decode().split("\r\n")[0]
        field = disposition.partition('name="')[2].partition('"')[0]
        if 'filename="' in disposition:
            data, name = content, disposition.partition('filename="')[2].partition('"')[0]
        else:
            fields[field] = content.decode()
    if data is None or fields.get("file_id") != item_id:
        raise error(400, "bad upload")
    offset = int(fields.get("offset", "0"))
    if offset != item["received"]:
        raise error(409, "upload goes on at %d" % item["received"])
    with open(h.state.path("ysi-" + item_id), "r+b") as f:
        f.seek(offset)
        f.write(data)
    item["received"] = offset + len(data)
    item["name"] = name
    raise Reply(200, {"status": "complete", "bytes": str(item["received"])})


def ysi_download(h, item_id):
    """A redirect to the bytes, from the offset a resumed download (a Range header) names."""
    st = h.state
    check_signature(h)
    item = st.items.get(item_id)
    if item is None or not item["committed"]:
        raise error(404, "unknown item", 404)
    if item["password"] and h.query.get("password") != item["password"]:
        raise error(403, "password required", 403)
    rng = h.headers.get("Range")
    start = int(rng.partition("=")[2].partition("-")[0]) if rng else 0
    path = "dl/%s/%s" % (item_id, secrets.token_hex(8))
    st.downloads[path] = (item_id, start)
    location = "%s/%s" % (h.host_url(), path)
    raise Reply(302, {"url": location}, headers=[("Location", location)])


def ysi_fetch(h, path):
    item_id, start = h.state.downloads.pop(path, (None, 0))
    if item_id is None:
        raise error(404, "unknown download", 404)
    raise Reply(200, body=open(h.state.path("ysi-" + item_id), "rb").read()[start:], content_type="application/octet-stream")


def main():
    p = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    p.add_argument("--port", type=int, action="append", default=[], help="plain HTTP port (repeatable)")
    p.add_argument("--tls-port", type=int, action="append", default=[], help="HTTPS port (repeatable)")
    p.add_argument("--cert", help="certificate (PEM) for the HTTPS ports")
    p.add_argument("--key", help="its private key (PEM)")
    p.add_argument("--user", action="append", default=[], help="email:password[:name] (repeatable)")
    p.add_argument("--store", default="store", help="folder that keeps what was sent")
    p.add_argument("--block-size", type=int, default=64 * 1024, help="Courier block size in bytes")
    p.add_argument("--session-uses", type=int, default=-1,
                   help="commands a Courier session serves before it is refused with error 451 (-1: no limit)")
    p.add_argument("--base-url", default="http://courier.example/courier/", help="baseurl status.cgi reports")
    p.add_argument("--ysi-api-key", default="YOUR_YSI_API_KEY")
    p.add_argument("--ysi-access-key", default="YOUR_YSI_ACCESS_KEY")
    p.add_argument("--verbose", action="store_true")
    args = p.parse_args()

    Handler.state = State(args)
    servers = [ThreadingHTTPServer(("0.0.0.0", port), Handler) for port in args.port]
    for port in args.tls_port:
        server = ThreadingHTTPServer(("0.0.0.0", port), Handler)
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(args.cert, args.key)
        server.socket = context.wrap_socket(server.socket, server_side=True)
        servers.append(server)
    for server in servers:
        threading.Thread(target=server.serve_forever, daemon=True).start()
    print("listening", flush=True)
    try:
        while True:
            time.sleep(3600)
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
