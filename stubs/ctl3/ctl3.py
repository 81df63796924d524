#!/usr/bin/env python3
"""Stand-in for the CTL3 keypad controller, which is not rebuilt here.

It opens a pseudo-terminal in raw mode, links it at the path given with --port (a name Mono's
SerialPort lists, such as /dev/ttyUSB42), prints "ready <path>" and answers Torbetor's device
protocol: the handshake, the version, status and time texts, IR learning (the signal it
"receives" is the hex in the --ir file, read 1 s after each learn request; no file, no answer),
and writing and reading the program, which it keeps in memory. It removes its link when it ends.
"""
import argparse
import datetime
import os
import pty
import select
import signal
import sys
import time
import tty

HANDSHAKE = bytes.fromhex("AA 03 00 18 01 01 01 FE 1F")


def crc16(data):
    """CRC-16 of Common.CRC16: reflected 0x8408, start 0xFFFF, no final XOR, high byte first."""
    crc = 0xFFFF
    for b in data:
        crc ^= b
        for _ in range(8):
            crc = (crc >> 1) ^ 0x8408 if crc & 1 else crc >> 1
    return bytes([crc >> 8, crc & 0xFF])


def frame(cmd, payload):
    head = bytes([0xAA, cmd, len(payload) >> 8, len(payload) & 0xFF]) + payload
    return head + crc16(head)


class Device:
    def __init__(self, fd, args):
        self.fd, self.args = fd, args
        self.program = {}      # (cmd, key, slot) -> payload of a stored 0x31/0x32/0x33 frame
        self.learn_at = None   # when the learned signal "arrives"

    def send(self, data):
        while data:
            data = data[os.write(self.fd, data):]

    def handle(self, cmd, p):
        if cmd == 0x10:
            self.send(self.args.version.encode())
        elif cmd == 0x11:
            self.send(self.args.status.encode())
        elif cmd == 0x12:
            self.send(datetime.datetime.now().strftime("%Y-%m-%d %H:%M:%S").encode())
        elif cmd == 0x20:
            self.learn_at = time.monotonic() + 1
            self.send(b"ok")
        elif cmd == 0x30:
            self.program.clear()
            self.send(b"ok")
        elif cmd == 0x31 and len(p) >= 4:
            self.program[(cmd, p[0], p[1])] = p
            self.send(b"ok")
        elif cmd in (0x32, 0x33) and len(p) >= 1:
            self.program[(cmd, p[0], 0)] = p
            self.send(b"ok")
        elif cmd == 0x3F and len(p) == 1:
            chk = 0
            for payload in self.program.values():
                for b in payload:
                    chk ^= b
            self.send(b"ok" if chk == p[0] else b"er")
        elif cmd == 0x40:
            self.send(b"".join(frame(k[0], self.program[k]) for k in sorted(self.program)))
        else:
            self.send(b"er")

    def feed(self, buf):
        """Answers every whole request in buf; returns what is left of an unfinished one."""
        while buf:
            if buf.startswith(HANDSHAKE):
                self.send(b"ok")
                buf = buf[len(HANDSHAKE):]
            elif HANDSHAKE.startswith(buf) or (buf[0] == 0xAA and len(buf) < 4):
                break
            elif buf[0] != 0xAA:
                buf = buf[1:]
            else:
                n = (buf[2] << 8) | buf[3]
                if len(buf) < n + 6:
                    break
                req, buf = buf[:n + 6], buf[n + 6:]
                if crc16(req[:-2]) != req[-2:]:
                    self.send(b"er")
                else:
                    self.handle(req[1], req[4:-2])
        return buf

    def learned(self):
        self.learn_at = None
        if self.args.ir and os.path.exists(self.args.ir):
            with open(self.args.ir) as f:
                self.send(frame(0x20, bytes.fromhex(f.read())))


def main():
    ap = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    ap.add_argument("--port", required=True)
    ap.add_argument("--version", default="1.0,1.0")
    ap.add_argument("--status", default="M", choices=["M", "S"])
    ap.add_argument("--ir")
    args = ap.parse_args()

    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(args.port):
        os.unlink(args.port)
    os.symlink(os.ttyname(slave), args.port)

    def stop(*_):
        if os.path.islink(args.port):
            os.unlink(args.port)
        sys.exit(0)
    signal.signal(signal.SIGTERM, stop)
    signal.signal(signal.SIGINT, stop)
    print("ready", args.port, flush=True)

    device, buf = Device(master, args), b""
    try:
        while True:
            if select.select([master], [], [], 0.05)[0]:
                buf = device.feed(buf + os.read(master, 65536))
            if device.learn_at is not None and time.monotonic() >= device.learn_at:
                device.learned()
    finally:
        stop()


if __name__ == "__main__":
    main()
