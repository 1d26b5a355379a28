#!/usr/bin/env python3
"""Stand-in for the theme-build service (themebuild.example in the code; THEME_BUILD_URL in
Server.xml points BrileRex's theme maker here).

    POST /uproj.php?id=<id>            the zipped project (multipart, field "attachment") is kept as
                                       <folder>/<id>.zip; answers "Success"
    GET  /cserv.php?id=theme           where to build: <ip>..</ip><port>..</port> (this service)
    GET  /build.cssp?id=<id>&ktid=<n>  checks the kept zip (a project needs AndroidManifest.xml)
                                       and answers a text, in EUC-KR as the program reads it

    python3 themebuild.py [port] [folder]      (default 8190 on 127.0.0.1, a new temp folder)
"""
import http.server
import os
import sys
import tempfile
import urllib.parse
import zipfile

port = int(sys.argv[1]) if len(sys.argv) > 1 else 8190
folder = sys.argv[2] if len(sys.argv) > 2 else tempfile.mkdtemp(prefix="themebuild-")


class Handler(http.server.BaseHTTPRequestHandler):
    def answer(self, text, charset="utf-8"):
        body = text.encode(charset)
        self.send_response(200)
        self.send_header("Content-Type", "text/html; charset=" + charset)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        url = urllib.parse.urlparse(self.path)
        query = urllib.parse.parse_qs(url.query)
        data = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        boundary = self.headers.get("Content-Type", "").split("boundary=")[-1].encode()
        if url.path != "/uproj.php" or "id" not in query:
            return self.answer("Fail")
        for part in data.split(b"--" + boundary):
            head, _, content = part.partition(b"\r\n\r\n")
            if b'name="attachment"' in head:
                with open(os.path.join(folder, os.path.basename(query["id"][0]) + ".zip"), "wb") as f:
                    f.write(content[:-2] if content.endswith(b"\r\n") else content)
                return self.answer("Success")
        self.answer("Fail")

    def do_GET(self):
        url = urllib.parse.urlparse(self.path)
        query = urllib.parse.parse_qs(url.query)
        if url.path == "/cserv.php":
            host, _, p = self.headers.get("Host", "127.0.0.1").partition(":")
            return self.answer("<ip>%s</ip><port>%s</port>" % (host, p or port))
        if url.path == "/build.cssp":
            pid = os.path.basename(query.get("id", [""])[0])
            path = os.path.join(folder, pid + ".zip")
            try:
                with zipfile.ZipFile(path) as z:
                    names = z.namelist()
            except (OSError, zipfile.BadZipFile):
                return self.answer("테마 빌드 실패: 프로젝트 %s 를 받지 못했습니다." % pid, "euc-kr")
            if "AndroidManifest.xml" not in names:
                return self.answer("테마 빌드 실패: AndroidManifest.xml 이 없습니다.", "euc-kr")
            return self.answer("테마 빌드 완료: %s (파일 %d개, 사용자 %s)"
                               % (pid, len(names), query.get("ktid", [""])[0]), "euc-kr")
        self.send_error(404)


print("themebuild on 127.0.0.1:%d, folder %s" % (port, folder), flush=True)
http.server.ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
