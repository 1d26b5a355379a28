#!/usr/bin/env python3
"""Stand-in for the talk proxy that lets a phone reach a PC by its PIN code.

A PC (Http.HttpCloudClient) connects and sends "REGISTER <PIN>\\n", then keeps the connection. An
HTTP request for /<PIN>/<page> on the same port is passed to that PC as "<byte count>\\n" and the
request with the path /<page>; the PC's answer comes back the same way and goes to the client.

    python3 relay.py [port]        (default 8188, on 127.0.0.1)
"""
import socketserver
import sys
import threading

pcs = {}  # PIN -> (read file, write file, lock, event set when the PC is gone)


def read_answer(f):
    line = f.readline()
    if not line:
        raise IOError("PC closed")
    return f.read(int(line))


class Handler(socketserver.StreamRequestHandler):
    def handle(self):
        first = self.rfile.readline()
        if first.startswith(b"REGISTER "):
            pin = first.split()[1].decode()
            gone = threading.Event()
            pcs[pin] = (self.rfile, self.wfile, threading.Lock(), gone)
            print("registered", pin, flush=True)
            gone.wait()
            return
        self.relay(first)

    def relay(self, first):
        parts = first.decode("latin-1").split(" ")
        if len(parts) < 3:
            return
        method, target, version = parts[0], parts[1], " ".join(parts[2:])
        head = b""
        length = 0
        while True:
            line = self.rfile.readline()
            if line in (b"\r\n", b"\n", b""):
                break
            head += line
            if line.lower().startswith(b"content-length:"):
                length = int(line.split(b":")[1])
        body = self.rfile.read(length) if length else b""

        pin, _, page = target[1:].partition("/")
        pc = pcs.get(pin)
        if pc is None:
            self.wfile.write(b"HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n")
            return
        request = ("%s /%s %s" % (method, page, version)).encode("latin-1") + head + b"\r\n" + body
        rfile, wfile, lock, gone = pc
        try:
            with lock:
                wfile.write(b"%d\n" % len(request) + request)
                wfile.flush()
                answer = read_answer(rfile)
        except (IOError, ValueError):
            pcs.pop(pin, None)
            gone.set()
            self.wfile.write(b"HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\n\r\n")
            return
        self.wfile.write(answer)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8188
    with Server(("127.0.0.1", port), Handler) as server:
        print("relay on 127.0.0.1:%d" % port, flush=True)
        server.serve_forever()
