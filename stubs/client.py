#!/usr/bin/env python3
"""Stand-in for the game client, which cannot be had here.

It connects to the server, sends the packets it is given, framed as the client frames them (a
three-character B64 length, the two-character header, the body), and prints every packet it receives
with its header and the control characters shown as [1], [2], ...

    python3 stubs/client.py [--host H] [--port P] [--wait S] PACKET ...

A PACKET is one argument: a header (two characters such as F_, or a number such as 101) followed by
arguments separated by spaces (quote them as in a shell):
    i:<int>   a VL64 integer        b:<0|1>  a VL64 boolean
    s:<text>  a B64-length string   r:<text> raw text as it is
Without PACKETs, one packet is read from each line of standard input. The pseudo-packet "wait N"
pauses N seconds while replies are printed. After the last packet the client waits --wait seconds.
"""
import argparse
import shlex
import socket
import sys
import threading
import time

ENCODING = "latin-1"


def b64(value, length):
    return "".join(chr(64 + ((value >> (6 * (length - 1 - i))) & 63)) for i in range(length))


def vl64(value):
    rest = abs(value)
    first = rest & 3
    rest >>= 2
    chars = []
    while rest:
        chars.append(chr(64 + (rest & 63)))
        rest >>= 6
    return chr(64 + ((len(chars) + 1) << 3) + (4 if value < 0 else 0) + first) + "".join(chars)


def build(line):
    parts = shlex.split(line)
    header = parts[0]
    body = b64(int(header), 2) if header.isdigit() else header
    for arg in parts[1:]:
        kind, _, value = arg.partition(":")
        if kind == "i":
            body += vl64(int(value))
        elif kind == "b":
            body += vl64(1 if value in ("1", "true") else 0)
        elif kind == "s":
            body += b64(len(value.encode(ENCODING)), 2) + value
        elif kind == "r":
            body += value
        else:
            raise ValueError("unknown argument type: " + arg)
    return b64(len(body.encode(ENCODING)), 3) + body


def visible(text):
    return "".join("[%d]" % ord(c) if ord(c) < 32 else c for c in text)


def receive(sock):
    pending = ""
    while True:
        try:
            data = sock.recv(65536)
        except OSError:
            break
        if not data:
            print("-- connection closed by the server", flush=True)
            break
        pending += data.decode(ENCODING)
        while "\x01" in pending:
            packet, pending = pending.split("\x01", 1)
            print("<< %s %s" % (visible(packet[:2]), visible(packet[2:])), flush=True)


def main():
    parser = argparse.ArgumentParser(description="Stand-in game client.")
    parser.add_argument("--host", default="localhost")
    parser.add_argument("--port", type=int, default=30000)
    parser.add_argument("--wait", type=float, default=1.0)
    parser.add_argument("packets", nargs="*")
    args = parser.parse_args()

    sock = socket.create_connection((args.host, args.port))
    threading.Thread(target=receive, args=(sock,), daemon=True).start()
    lines = args.packets or (line.strip() for line in sys.stdin)
    for line in lines:
        if not line or line.startswith("#"):
            continue
        if line.startswith("wait "):
            time.sleep(float(line.split()[1]))
            continue
        frame = build(line)
        print(">> %s" % visible(frame), flush=True)
        sock.sendall(frame.encode(ENCODING))
        time.sleep(0.2)
    time.sleep(args.wait)
    sock.close()


if __name__ == "__main__":
    main()
