#!/usr/bin/env python3
"""Stand-in for the iForce/eNaTIS payment API, which can't be had here.

Serves POST infringement/payinfringement (eNaTIS) and POST IForce/registerpayment (iForce)
on 127.0.0.1, over the outstanding fines in fines.json beside this file. A fine is paid
once, for exactly its amount due; the state lives in memory, so a restart resets it.
Usage: payment_api.py PORT
"""
import itertools
import json
import os
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "fines.json")) as f:
    FINES = {fine["noticeNumber"]: fine for fine in json.load(f)}
PAID = set()
LOCK = threading.Lock()
NUMBERS = itertools.count(1)


class PaymentError(Exception):
    def __init__(self, status, message):
        super().__init__(message)
        self.status = status


def settle(source, notice, amount, authority=None):
    """Marks the fine paid and returns the number issued for the payment."""
    fine = FINES.get(notice)
    if fine is None or fine["source"].upper() != source or (authority is not None and fine["issuingAuthority"] != authority):
        raise PaymentError(404, f"Infringement {notice} not found")
    if round(float(amount), 2) != round(fine["amountDue"], 2):
        raise PaymentError(400, f"Amount {amount} does not match the amount due of {fine['amountDue']}")
    with LOCK:
        if notice in PAID:
            raise PaymentError(409, f"Infringement {notice} is already paid")
        PAID.add(notice)
        return next(NUMBERS)


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        try:
            body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
            if self.path == "/infringement/payinfringement":
                n = settle("ENATIS", body.get("infringementNoticeNumber"), body.get("amount"))
                self.answer(200, {"payResult": "PAID", "invoiceNumber": f"INV{n:06d}", "receiptNumber": f"RCP{n:06d}"})
            elif self.path == "/IForce/registerpayment":
                amount = body.get("paymentAmount")
                n = settle("IFORCE", body.get("noticeNumber"), amount, body.get("issuingAuthorityCode"))
                self.answer(200, {"transactionId": f"IF{n:06d}", "resultCode": 0, "resultDescription": "Payment registered",
                                  "amountPaid": amount, "contemptAmountPaid": 0})
            else:
                raise PaymentError(404, f"No such endpoint: {self.path}")
        except PaymentError as e:
            self.answer(e.status, {"statusCode": e.status, "message": str(e)})
        except (ValueError, TypeError, AttributeError) as e:
            self.answer(400, {"statusCode": 400, "message": f"Bad request: {e}"})

    def answer(self, status, payload):
        data = json.dumps(payload).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
