#!/usr/bin/env python3
"""Stand-in for the restaurant POS server that PrintKOT polls.

  python3 pos_server.py [PORT] [JOBS]   (defaults: 8080, run/jobs beside stubs/)

Print work for restaurant ID is queued as .json files in JOBS/ID/, each holding the lists KOT,
Bill and ReportContents. A poll hands out every queued file once, then moves it to JOBS/ID/done/.
Printed-bill confirmations are appended to JOBS/printed-bills.txt.
"""
import json
import os
import sys
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8080
JOBS = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "run", "jobs")
HOLD_SECONDS = 3
TICKS_AT_UNIX_EPOCH = 621355968000000000


def take_work(folder):
    work = {"KOT": [], "Bill": [], "ReportContents": []}
    names = sorted(n for n in os.listdir(folder) if n.endswith(".json"))
    for name in names:
        path = os.path.join(folder, name)
        with open(path, encoding="utf-8-sig") as f:
            job = json.load(f)
        for key in work:
            work[key].extend(job.get(key) or [])
        os.makedirs(os.path.join(folder, "done"), exist_ok=True)
        os.replace(path, os.path.join(folder, "done", name))
    return work, bool(names)


class Handler(BaseHTTPRequestHandler):
    def log_request(self, code="-", size="-"):
        headers = "; ".join("%s: %s" % (k, v) for k, v in self.headers.items() if "-client-" in k.lower())
        stamp = " TimeStamp %s" % self.stamp if hasattr(self, "stamp") else ""
        print("%s %s %s%s [%s]" % (self.command, self.path, code, stamp, headers), flush=True)

    def answer(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        parts = self.path.strip("/").split("/")
        if len(parts) != 5 or parts[:2] != ["api", "Restaurant"] or parts[3] != "PrintKOTv2":
            return self.answer(404, {"S": "not found"})
        folder = os.path.join(JOBS, parts[2])
        deadline = time.time() + HOLD_SECONDS
        while True:
            if not os.path.isdir(folder):
                if time.time() >= deadline:
                    return self.answer(200, {"S": "restaurant %s is not served here" % parts[2], "Result": None})
            else:
                work, found = take_work(folder)
                if found or time.time() >= deadline:
                    break
            time.sleep(0.2)
        now = TICKS_AT_UNIX_EPOCH + int(time.time() * 10000000)
        work["TimeStamp"] = self.stamp = max(now, int(parts[4]) + 1)
        self.answer(200, {"S": "success", "Result": work})

    def do_POST(self):
        parts = self.path.strip("/").split("/")
        if len(parts) != 6 or parts[:2] != ["api", "Restaurant"] or parts[3] != "Order" or parts[5] != "PrintingServicePrintedSuccessfully":
            return self.answer(404, {"S": "not found"})
        self.rfile.read(int(self.headers.get("Content-Length") or 0))
        line = "restaurant %s bill %s printed" % (parts[2], parts[4])
        with open(os.path.join(JOBS, "printed-bills.txt"), "a") as f:
            f.write(line + "\n")
        print(line, flush=True)
        self.answer(200, {"S": "success"})


if __name__ == "__main__":
    os.makedirs(JOBS, exist_ok=True)
    print("POS server stand-in on 127.0.0.1:%d, jobs in %s" % (PORT, os.path.abspath(JOBS)), flush=True)
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
