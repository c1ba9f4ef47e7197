#!/usr/bin/env python3
"""Stand-in for DocuSign's servers, for tests and the example on this machine: not DocuSign's code.

It is an HTTP proxy on 127.0.0.1 that answers CONNECT to DocuSign's hosts itself (TLS with a
self-signed certificate made here and trusted for Mono) and serves a small account server
(/oauth/auth, /oauth/token, /oauth/userinfo) and the eSignature REST calls that DSAPI makes
(login_information, envelopes, sender, recipient and console views), from the directory in
docusign.json. It forwards nothing anywhere. Usage: python3 stubs/docusign.py [PORT]
"""
import base64, html, json, os, secrets, ssl, subprocess, sys, threading, uuid
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlencode, urlsplit

HERE = os.path.dirname(os.path.abspath(__file__))
CERTS = os.path.join(HERE, "certs")
with open(os.path.join(HERE, "docusign.json")) as f:
    DIRECTORY = json.load(f)
USERS = {u["id"]: u for u in DIRECTORY["users"]}
ACCOUNTS = {a["id"]: a for a in DIRECTORY["accounts"]}
CLIENTS = {i["client_id"]: i["secret"] for i in DIRECTORY["integrations"]}
codes, access, refresh, envelopes, views = {}, {}, {}, {}, {}
lock = threading.Lock()


def make_certificate():
    cert, key = os.path.join(CERTS, "cert.pem"), os.path.join(CERTS, "key.pem")
    if not os.path.exists(cert):  # a subject of its own, so that Mono's store takes each new one
        os.makedirs(CERTS, exist_ok=True)
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "3650",
                        "-keyout", key, "-out", cert, "-subj", "/CN=DocuSign stand-in " + secrets.token_hex(4),
                        "-addext", "subjectAltName=DNS:*.docusign.com,DNS:*.docusign.net"],
                       check=True, stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL)
    # cert-sync makes Mono's user store hold this certificate alone, whichever clone ran it last
    subprocess.run(["cert-sync", "--user", cert], check=True, stdout=subprocess.DEVNULL)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    return context


def user_accounts(user):
    return [(a, a["members"][user["id"]]) for a in DIRECTORY["accounts"] if user["id"] in a["members"]]


def host_of(account):
    return urlsplit(account["base_uri"]).hostname


class ApiError(Exception):
    def __init__(self, status, code, message):
        super().__init__(message)
        self.status, self.code, self.message = status, code, message


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    tls = None

    def log_message(self, *args):
        pass

    def do_CONNECT(self):
        self.send_response(200, "Connection established")
        self.end_headers()
        self.wfile.flush()
        self.connection = self.tls.wrap_socket(self.connection, server_side=True)
        self.rfile = self.connection.makefile("rb")
        self.wfile = self.connection.makefile("wb", buffering=0)
        self.close_connection = False

    def do_GET(self):
        self.serve("GET")

    def do_POST(self):
        self.serve("POST")

    def serve(self, method):
        url = urlsplit(self.path)
        self.host = (self.headers.get("Host") or "").split(":")[0]
        self.query = {k: v[0] for k, v in parse_qs(url.query).items()}
        length = int(self.headers.get("Content-Length") or 0)
        self.body = self.rfile.read(length).decode("utf-8") if length else ""
        parts = [p for p in url.path.split("/") if p]
        try:
            if parts[:1] == ["oauth"]:
                self.oauth(method, parts[1:])
            elif parts[:2] == ["restapi", "v2.1"]:
                self.rest(method, parts[2:])
            elif method == "GET" and len(parts) == 2 and parts[0] == "view":
                self.view_page(parts[1])
            else:
                raise ApiError(404, "RESOURCE_NOT_FOUND", "No such resource.")
        except ApiError as e:
            self.reply(e.status, {"errorCode": e.code, "message": e.message})

    def reply(self, status, data=None, content_type="application/json", headers=()):
        body = json.dumps(data).encode() if content_type == "application/json" else data.encode()
        self.send_response(status)
        for name, value in headers:
            self.send_header(name, value)
        self.send_header("Content-Type", content_type + "; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    # Account server
    def oauth(self, method, parts):
        if method == "GET" and parts == ["auth"]:
            q = self.query
            kind = q.get("response_type")
            if q.get("client_id") not in CLIENTS or kind not in ("code", "token") or "redirect_uri" not in q:
                raise ApiError(400, "invalid_request", "Unknown client_id or response_type.")
            user = DIRECTORY["users"][0]
            state = {"state": q["state"]} if "state" in q else {}
            if kind == "code":
                code = secrets.token_urlsafe(24)
                codes[code] = (q["client_id"], user["id"])
                target = q["redirect_uri"] + "?" + urlencode(dict(code=code, **state))
            else:
                token = self.issue(user["id"])["access_token"]
                target = q["redirect_uri"] + "#" + urlencode(
                    dict(access_token=token, token_type="Bearer", expires_in=28800, **state))
            self.reply(302, "", "text/html", [("Location", target)])
        elif method == "POST" and parts == ["token"]:
            auth = self.headers.get("Authorization", "")
            try:
                client, secret = base64.b64decode(auth[6:]).decode().split(":", 1)
            except ValueError:
                client, secret = None, None
            if not auth.startswith("Basic ") or client not in CLIENTS or CLIENTS[client] != secret:
                raise ApiError(401, "invalid_client", "Unknown client or wrong secret.")
            form = {k: v[0] for k, v in parse_qs(self.body).items()}
            with lock:
                if form.get("grant_type") == "authorization_code" and codes.get(form.get("code"), (None,))[0] == client:
                    self.reply(200, self.issue(codes.pop(form["code"])[1]))
                elif form.get("grant_type") == "refresh_token" and form.get("refresh_token") in refresh:
                    self.reply(200, self.issue(refresh[form["refresh_token"]]))
                else:
                    raise ApiError(400, "invalid_grant", "The code or refresh token is not valid.")
        elif method == "GET" and parts == ["userinfo"]:
            user = self.bearer_user()
            if user is None:
                raise ApiError(401, "invalid_token", "The access token is not valid.")
            self.reply(200, {"sub": user["id"], "name": user["name"], "email": user["email"], "accounts": [
                {"account_id": a["id"], "is_default": "true" if d else "false", "account_name": a["name"],
                 "base_uri": a["base_uri"]} for a, d in user_accounts(user)]})
        else:
            raise ApiError(404, "RESOURCE_NOT_FOUND", "No such resource.")

    def issue(self, user_id):
        token = {"access_token": secrets.token_urlsafe(32), "token_type": "Bearer", "expires_in": 28800,
                 "refresh_token": secrets.token_urlsafe(32)}
        access[token["access_token"]] = refresh[token["refresh_token"]] = user_id
        return token

    def bearer_user(self):
        auth = self.headers.get("Authorization", "")
        return USERS.get(access.get(auth[7:])) if auth.startswith("Bearer ") else None

    # eSignature REST
    def rest_user(self):
        legacy = self.headers.get("X-DocuSign-Authentication")
        if legacy is None:
            user = self.bearer_user()
        else:
            try:
                cred = json.loads(legacy)
            except ValueError:
                cred = {}
            user = next((u for u in USERS.values() if u["email"] == cred.get("Username")
                         and u["password"] == cred.get("Password")), None)
            if cred.get("IntegratorKey") not in CLIENTS:
                user = None
        if user is None:
            raise ApiError(401, "USER_AUTHENTICATION_FAILED", "One or both of Username and Password are invalid.")
        return user

    def rest(self, method, parts):
        user = self.rest_user()
        if method == "GET" and parts == ["login_information"]:
            return self.reply(200, {"loginAccounts": [
                {"accountId": a["id"], "name": a["name"], "email": user["email"], "userName": user["name"],
                 "userId": user["id"], "isDefault": "true" if d else "false",
                 "baseUrl": a["base_uri"] + "/restapi/v2.1/accounts/" + a["id"]} for a, d in user_accounts(user)]})
        if method != "POST" or len(parts) < 3 or parts[0] != "accounts":
            raise ApiError(404, "RESOURCE_NOT_FOUND", "No such resource.")
        account = ACCOUNTS.get(parts[1])
        if account is None or user["id"] not in account["members"]:
            raise ApiError(400, "USER_LACKS_MEMBERSHIP", "The user is not a member of this account.")
        if self.host != host_of(account):
            raise ApiError(400, "INVALID_REQUEST_BASE_URL", "Use the account's base URI: " + account["base_uri"])
        request = json.loads(self.body or "{}")
        if parts[2:] == ["envelopes"]:
            return self.create_envelope(account, request)
        if parts[2:] == ["views", "console"]:
            envelope = None
            if request.get("envelopeId"):
                envelope = self.envelope(account, request["envelopeId"])
            return self.make_view(account, envelope, None, request)
        if len(parts) != 6 or parts[2] != "envelopes" or parts[4] != "views":
            raise ApiError(404, "RESOURCE_NOT_FOUND", "No such resource.")
        envelope = self.envelope(account, parts[3])
        if parts[5] == "sender":
            if envelope["status"] != "created":
                raise ApiError(400, "ENVELOPE_INVALID_STATUS", "Only a draft envelope has a sender view.")
            return self.make_view(account, envelope, None, request)
        if parts[5] == "recipient":
            signer = next((s for s in envelope["signers"] if s.get("recipientId") == request.get("recipientId")
                           and s.get("email") == request.get("email") and s.get("userId") == request.get("userId")
                           and s.get("name") == request.get("userName")), None)
            if envelope["status"] != "sent" or signer is None:
                raise ApiError(400, "UNKNOWN_ENVELOPE_RECIPIENT",
                               "The recipient you have identified is not a valid recipient of the specified envelope.")
            return self.make_view(account, envelope, signer, request)
        raise ApiError(404, "RESOURCE_NOT_FOUND", "No such resource.")

    def envelope(self, account, envelope_id):
        envelope = envelopes.get(envelope_id)
        if envelope is None or envelope["account"] != account["id"]:
            raise ApiError(400, "ENVELOPE_DOES_NOT_EXIST", "The envelope specified does not exist in this account.")
        return envelope

    def create_envelope(self, account, request):
        status = request.get("status") or "created"
        documents = []
        for d in request.get("documents") or []:
            if not d.get("documentBase64"):
                raise ApiError(400, "INVALID_REQUEST_BODY", "Document %s has no content." % d.get("name"))
            documents.append({"name": d.get("name"), "bytes": base64.b64decode(d["documentBase64"])})
        signers = (request.get("recipients") or {}).get("signers") or []
        if status not in ("created", "sent"):
            raise ApiError(400, "INVALID_ENVELOPE_STATUS", "An envelope is created as 'created' or 'sent'.")
        if status == "sent" and not signers:
            raise ApiError(400, "ENVELOPE_HAS_NO_RECIPIENTS", "A sent envelope needs at least one signer.")
        envelope_id = str(uuid.uuid4())
        envelopes[envelope_id] = {"account": account["id"], "subject": request.get("emailSubject") or "",
                                  "documents": documents, "signers": signers, "status": status}
        self.reply(201, {"envelopeId": envelope_id, "status": status, "uri": "/envelopes/" + envelope_id,
                         "statusDateTime": datetime.now(timezone.utc).isoformat()})

    def make_view(self, account, envelope, signer, request):
        token = secrets.token_urlsafe(24)
        views[token] = (account, envelope, signer, request.get("returnUrl") or "")
        self.reply(201, {"url": account["base_uri"] + "/view/" + token})

    def view_page(self, token):
        account, envelope, signer, return_url = views.get(token, (None,) * 4)
        if account is None or self.host != host_of(account):
            raise ApiError(404, "INVALID_TOKEN", "This view has expired or was used already.")
        del views[token]
        lines = ["<h1>%s</h1>" % html.escape(account["name"])]
        if envelope:
            lines.append("<p>Subject: %s</p><ul>" % html.escape(envelope["subject"]))
            lines += ["<li>%s (%d bytes)</li>" % (html.escape(d["name"] or ""), len(d["bytes"]))
                      for d in envelope["documents"]]
            lines.append("</ul>")
        if signer:
            lines.append("<p>Signer: %s &lt;%s&gt;</p>" % (html.escape(signer.get("name") or ""),
                                                          html.escape(signer.get("email") or "")))
        lines.append('<a href="%s">Done</a>' % html.escape(return_url))
        self.reply(200, "<html><body>%s</body></html>" % "".join(lines), "text/html")


def main():
    Handler.tls = make_certificate()
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 0
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print("listening on 127.0.0.1:%d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
