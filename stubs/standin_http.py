#!/usr/bin/env python3
"""Stand-in for the HTTP servers the program talks to (stubs/with-standins.sh starts it):
- the time-stamping authority (RFC 3161): POST /tsa, application/timestamp-query; a body that is a CMS
  SignedData wrapping the request (the program's TSA authorization modes 1 and 2) is unwrapped first;
  answered by `openssl ts -reply`, signed by the test PKI's tsa.pem/tsa.key with its chain. It serves its own
  policies only, 1.2.3.4.1 (the default) and 1.2.3.4.2: a request for another policy gets the rejection that
  `openssl ts -reply` gives (unacceptedPolicy), a request it cannot read status rejection;
- the CRL distribution points: GET /crl/NAME.crl serves the test PKI's NAME.crl (DER);
- the vendor's update server: GET /Quavelio/version.xml carries the version written in STATEDIR/version
  (503 while that file is missing: "server down");
- a proxy: absolute-URI (proxy-form) requests are answered the same way once they carry Proxy-Authorization
  Basic with a login that is not empty (else 407 with Proxy-Authenticate); each login it gets is appended to
  STATEDIR/proxy.log.
Usage: standin_http.py PKIDIR STATEDIR [PORT]   (PORT defaults to 80, on 127.0.0.1; STATEDIR: its working files)
"""
import base64, os, re, subprocess, sys, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

PKI, STATE = sys.argv[1], sys.argv[2]
PORT = int(sys.argv[3]) if len(sys.argv) > 3 else 80
VERSION_FILE = os.path.join(STATE, "version")
LOCK = threading.Lock()


def openssl(*args):
    return subprocess.run(("openssl",) + args, capture_output=True, check=True).stdout


def timestamp(body):
    with LOCK:
        req = os.path.join(STATE, "req.der")
        open(req, "wb").write(body)
        # A TimeStampReq starts with its version INTEGER; a CMS ContentInfo with its content type OID.
        hl = 2 + (body[1] & 0x7F if body[1] & 0x80 else 0)
        if body[hl] == 0x06:
            openssl("cms", "-verify", "-noverify", "-inform", "DER", "-in", req, "-out", req + ".in")
            os.replace(req + ".in", req)
        with open(os.path.join(STATE, "chain.pem"), "w") as f:  # read at each request: stubs/pki.sh may renew the PKI
            f.write(open(os.path.join(PKI, "qca.pem")).read() + open(os.path.join(PKI, "qroot.pem")).read())
        cnf = os.path.join(STATE, "tsa.cnf")
        with open(cnf, "w") as f:
            f.write("[tsa]\nserial=%s/serial\nsigner_cert=%s/tsa.pem\nsigner_key=%s/tsa.key\ncerts=%s/chain.pem\n"
                    "signer_digest=sha256\ndefault_policy=1.2.3.4.1\nother_policies=1.2.3.4.2\n"
                    "digests=sha1,sha256,sha384,sha512\naccuracy=secs:1\nordering=no\ntsa_name=no\n"
                    % (STATE, PKI, PKI, STATE))
        openssl("ts", "-reply", "-config", cnf, "-section", "tsa", "-queryfile", req, "-out", req + ".tsr")
        return open(req + ".tsr", "rb").read()


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def answer(self, code, data=b"", ctype="text/plain"):
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def proxy_refused(self):
        """A proxy-form request without a Basic login that is not empty: answered 407 (True)."""
        if not urlsplit(self.path).scheme:
            return False
        m = re.fullmatch(r"Basic\s+(\S+)", self.headers.get("Proxy-Authorization", ""))
        login = base64.b64decode(m.group(1)).decode(errors="replace").partition(":")[0] if m else ""
        if login:
            with LOCK, open(os.path.join(STATE, "proxy.log"), "a") as f:
                f.write(login + "\n")
            return False
        self.send_response(407)
        self.send_header("Proxy-Authenticate", 'Basic realm="proxy"')
        self.send_header("Content-Length", "0")
        self.end_headers()
        return True

    def do_GET(self):
        if self.proxy_refused():
            return
        path = urlsplit(self.path).path
        m = re.fullmatch(r"/crl/([A-Za-z0-9_-]+\.crl)", path)
        if m and os.path.exists(os.path.join(PKI, m.group(1))):
            return self.answer(200, open(os.path.join(PKI, m.group(1)), "rb").read(), "application/pkix-crl")
        if path == "/Quavelio/version.xml":
            if not os.path.exists(VERSION_FILE):
                return self.answer(503)
            version = open(VERSION_FILE).read().strip()
            return self.answer(200, ('<?xml version="1.0" encoding="utf-8"?>\r\n<application><version>%s</version></application>'
                                     % version).encode(), "text/xml")
        self.answer(404)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.proxy_refused():
            return
        if urlsplit(self.path).path != "/tsa" or not body:
            return self.answer(404)
        try:
            self.answer(200, timestamp(body), "application/timestamp-reply")
        except (subprocess.CalledProcessError, AttributeError, IndexError) as e:
            self.log_error("TSA: %s %s", e, getattr(e, "stderr", b"").decode(errors="replace"))
            # TimeStampResp { PKIStatusInfo { rejection, failInfo badDataFormat } }, as a TSA answers a bad request
            self.answer(200, bytes.fromhex("3009300702010203020204"), "application/timestamp-reply")


ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
