#!/usr/bin/env python3
# Stand-in for the burner board on its USB serial line: no board can be had here.
# It opens a pseudo-terminal, links its slave at the given path and answers the program's requests:
# 'VV', 'FF' and 'GG' at the board's own baud, the bootloader's commands at 115200, nothing else.
# Usage: board.py PATH [--board 1.0] [--firmware 2.3] [--software 1] [--baud 921600] [--glitch N]
# --glitch N misreads one byte of the Nth page read back, once, as a noisy line would.
import argparse, os, pty, signal, sys, termios, tty

parser = argparse.ArgumentParser()
parser.add_argument("path")
parser.add_argument("--board", default="1.0")
parser.add_argument("--firmware", default="2.3")
parser.add_argument("--software", type=int, default=1)
parser.add_argument("--baud", type=int, default=921600)
parser.add_argument("--glitch", type=int, default=0)
args = parser.parse_args()

def version(text):
    return bytes(int(n) for n in text.split("."))

BOOTLOADER_BAUD = 115200
SPEEDS = {getattr(termios, "B%d" % b): b for b in (4800, 9600, 38400, 57600, 115200, 230400, 460800, 921600)}
flash = bytearray(b"\xff" * 32768)
address = 0
reads = 0

SIZES = {ord(c): n for c, n in (("V", 2), ("F", 2), ("G", 2), ("0", 2), ("A", 3), ("B", 22), ("E", 7),
                                 ("P", 2), ("u", 2), ("U", 4), ("t", 5), ("Q", 2))}

def length(buf):
    """The length of the command at the start of buf, or None while it is incomplete."""
    if buf[0] == ord("d"):
        return 5 + (buf[1] << 8 | buf[2]) if len(buf) >= 3 else None
    return SIZES.get(buf[0], 1)

def answer(cmd, baud):
    global address, reads
    if baud == args.baud:
        if cmd == b"VV":
            return b"\x05" + version(args.board)
        if cmd == b"FF":
            return version(args.firmware)
        if cmd == b"GG":
            return bytes([args.software, 0])
    if baud != BOOTLOADER_BAUD or cmd[-1] != 0x20:
        return b""
    op = chr(cmd[0])
    if op == "A":
        return bytes([0x14, {0x81: 0x08, 0x82: 0x00}.get(cmd[1], 0), 0x10])
    if op == "u":
        return b"\x14\x1e\x95\x0f\x10"
    if op == "U":
        address = (cmd[1] | cmd[2] << 8) * 2
    if op == "d":
        flash[address:address + len(cmd) - 5] = cmd[4:-1]
    if op == "t":
        reads += 1
        page = flash[address:address + (cmd[1] << 8 | cmd[2])]
        if reads == args.glitch:
            page[0] ^= 0xFF
        return b"\x14" + page + b"\x10"
    return b"\x14\x10" if op in "0BEPUdQ" else b""

master, slave = pty.openpty()
tty.setraw(slave)
if os.path.lexists(args.path):
    os.remove(args.path)
os.symlink(os.ttyname(slave), args.path)
signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
try:
    buf = b""
    while True:
        buf += os.read(master, 4096)
        while buf and length(buf) is not None and len(buf) >= length(buf):
            n = length(buf)
            os.write(master, answer(buf[:n], SPEEDS.get(termios.tcgetattr(slave)[5])))
            buf = buf[n:]
finally:
    os.remove(args.path)
