#!/usr/bin/env python3
"""Stand-in for the talk service that BrileRex asks for its chat rooms and messages.

It keeps the account, the users, the chat rooms and their messages in a JSON data file (talk-data.json
beside this script is the one shipped; pass a copy, since reads are written back to it). The file is
read again on every request, so messages added to it show up at the next poll.

    POST /android/chats/nlist.json    the rooms with unread messages:
        {"status":0,"total":N,"chatInfos":[{chatId,type,displayMembers,lastMessage,lastUpdatedAt,newMessageCount}]}
    POST /android/chats/<chatId>.json  (form field since=<sendAt>) the room's messages after since, each
        {type,message,attachment,sendAt,author:{userId,nickName,profileImageUrl}}; they become read.
    GET  /img/<file>                  the users' pictures and the photos (from img/ beside this script);
                                      attachment keys ending in Url name such files
    GET  /phone/account               what the paired phone knows: account, its chat room list and the
                                      address-book names, for stubs/phone (which writes config.cfg)

The talk calls need the account's A and S headers; others get {"status":-500}.

    python3 talk.py <port> <data file>
"""
import http.server
import json
import os
import sys
import threading
import urllib.parse

HERE = os.path.dirname(os.path.abspath(__file__))
lock = threading.Lock()


def text(message):
    """A message as the room lists show it: notices (objects) show as nothing."""
    return message if isinstance(message, str) else ""


def load():
    with open(DATA, encoding="utf-8") as f:
        return json.load(f)


def save(data):
    with open(DATA, "w", encoding="utf-8") as f:
        json.dump(data, f, ensure_ascii=False, indent=1)


class Handler(http.server.BaseHTTPRequestHandler):
    def base(self):
        return "http://%s" % self.headers.get("Host", "127.0.0.1:%d" % PORT)

    def user(self, data, user_id):
        u = next(u for u in data["users"] if u["userId"] == user_id)
        return {"userId": u["userId"], "nickName": u["nickName"], "statusMessage": u["statusMessage"],
                "profileImageUrl": "%s/img/%s" % (self.base(), u["profileImage"]),
                "fullProfileImageUrl": "%s/img/%s" % (self.base(), u["fullProfileImage"])}

    def others(self, data, room):
        return [self.user(data, m) for m in room["members"] if m != data["account"]["myid"]]

    def answer(self, body, kind="application/json; charset=utf-8"):
        if isinstance(body, str):
            body = body.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        path = urllib.parse.urlparse(self.path).path
        if path.startswith("/img/"):
            name = os.path.basename(path)
            try:
                with open(os.path.join(HERE, "img", name), "rb") as f:
                    return self.answer(f.read(), "image/png")
            except OSError:
                return self.send_error(404)
        if path == "/phone/account":
            with lock:
                data = load()
            acc = data["account"]
            rooms = [{"id": r["chatId"], "type": r["type"], "members": self.others(data, r),
                      "last_message": text(r["messages"][-1]["message"]) if r["messages"] else "",
                      "last_updated_at": r["messages"][-1]["sendAt"] if r["messages"] else 0}
                     for r in data["rooms"]]
            config = {"a": acc["a"], "s": acc["s"], "ua": acc["ua"], "myid": acc["myid"],
                      "chat_rooms": json.dumps({"chat_rooms": rooms}, ensure_ascii=False)}
            for u in data["users"]:
                config[u["userId"]] = u.get("addressName", "")
            return self.answer(json.dumps(config, ensure_ascii=False))
        self.send_error(404)

    def do_POST(self):
        length = int(self.headers.get("Content-Length", 0))
        form = urllib.parse.parse_qs(self.rfile.read(length).decode("utf-8"))
        path = urllib.parse.urlparse(self.path).path
        with lock:
            data = load()
            acc = data["account"]
            if self.headers.get("A") != acc["a"] or self.headers.get("S") != acc["s"]:
                return self.answer(json.dumps({"status": -500}))
            if path == "/android/chats/nlist.json":
                infos = []
                for r in data["rooms"]:
                    unread = [m for m in r["messages"] if not m.get("read")]
                    if not unread:
                        continue
                    last = r["messages"][-1]
                    infos.append({"chatId": r["chatId"], "type": r["type"],
                                  "displayMembers": self.others(data, r),
                                  "lastMessage": text(last["message"]),
                                  "lastUpdatedAt": last["sendAt"], "newMessageCount": len(unread)})
                return self.answer(json.dumps({"status": 0, "total": len(infos), "chatInfos": infos}, ensure_ascii=False))
            chat_id = os.path.basename(path)[:-len(".json")]
            room = next((r for r in data["rooms"] if str(r["chatId"]) == chat_id), None)
            if room is None:
                return self.answer(json.dumps({"status": -404}))
            since = int(form.get("since", ["0"])[0] or 0)
            logs = []
            for m in room["messages"]:
                if m["sendAt"] <= since:
                    continue
                m["read"] = True
                log = {k: m[k] for k in ("type", "message", "sendAt")}
                log["attachment"] = {k: ("%s/%s" % (self.base(), v) if k.endswith("Url") else v)
                                     for k, v in m.get("attachment", {}).items()}
                log["author"] = self.user(data, m["authorId"])
                logs.append(log)
            save(data)
            return self.answer(json.dumps({"status": 0, "chatLogs": logs}, ensure_ascii=False))

    def log_message(self, fmt, *args):
        sys.stderr.write("talk: " + fmt % args + "\n")


if __name__ == "__main__":
    PORT = int(sys.argv[1])
    DATA = sys.argv[2]
    server = http.server.ThreadingHTTPServer(("127.0.0.1", PORT), Handler)
    print("talk service on 127.0.0.1:%d" % PORT, flush=True)
    server.serve_forever()
