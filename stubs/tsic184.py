#!/usr/bin/env python3
"""Stand-in for TSIC184 stepper drives on an RS-485 Modbus RTU bus, for machines without the bus.

Usage: tsic184.py LINK ADDRESS...

Opens a pseudo-terminal, links its slave end at LINK and answers Modbus RTU there as one TSIC184
drive per given address; other addresses stay silent, as an absent drive does. Each drive holds the
50 registers of TSIC184.TSIC184statusType (32-bit and float values low word first). Prints one line
per request. Mono's SerialPort needs stubs/ptyshim.so preloaded to open the pseudo-terminal.
"""
import os
import pty
import select
import signal
import struct
import sys
import time
import tty

STEPS_PER_REVOLUTION = 3200  # TStepper.StepCount
REGISTERS = 50
VMIN, VMAX, AMAX, XDEST, XMOVE, XACT, VACT, HOME = 0, 2, 4, 6, 8, 10, 14, 16
MOTOR_IS_GET_HOME, MOTOR_IS_GET_POS = 24, 25
REAL_XDEST, REAL_XMOVE, REAL_XACT, REAL_VACT, REAL_MOTOR_HOME, REAL_TEST_REG = 32, 34, 36, 40, 42, 46
COIL_DISABLE, COIL_ENABLE, COIL_STOP, COIL_RESET, COIL_OUT1, COIL_OUT2 = 0x1388, 0x1389, 0x138A, 0x138B, 0x139D, 0x139E
INPUTS = 0x0FA0


def crc16(data):
    crc = 0xFFFF
    for byte in data:
        crc ^= byte
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return crc


class ModbusError(Exception):
    """An exception reply with its code."""


class Drive:
    def __init__(self):
        self.reg = [0] * REGISTERS
        self.set_u32(VMIN, 200)    # steps per second
        self.set_u32(VMAX, 2000)   # steps per second
        self.set_u32(AMAX, 4000)   # steps per second squared
        self.set_float(REAL_TEST_REG, 1234.5677)
        self.enabled = True
        self.homed = False
        self.position = 0.0
        self.outputs = {COIL_OUT1: False, COIL_OUT2: False}
        self.time = time.monotonic()
        self.run()

    def u32(self, n):
        return self.reg[n] | self.reg[n + 1] << 16

    def i32(self, n):
        return struct.unpack("<i", struct.pack("<I", self.u32(n)))[0]

    def set_u32(self, n, value):
        value &= 0xFFFFFFFF
        self.reg[n], self.reg[n + 1] = value & 0xFFFF, value >> 16

    def float(self, n):
        return struct.unpack("<f", struct.pack("<HH", self.reg[n], self.reg[n + 1]))[0]

    def set_float(self, n, value):
        self.reg[n], self.reg[n + 1] = struct.unpack("<HH", struct.pack("<f", value))

    def set_target(self, steps):
        self.set_u32(XDEST, steps)
        self.set_float(REAL_XDEST, steps / STEPS_PER_REVOLUTION)

    def run(self):
        """Moves the drive on by the time gone since the last request and sets its status."""
        now = time.monotonic()
        step = self.u32(VMAX) * (now - self.time)
        self.time = now
        target = self.i32(XDEST)
        speed = 0
        if self.homed and self.enabled and round(self.position) != target:
            speed = self.u32(VMAX) if target > self.position else -self.u32(VMAX)
            if abs(target - self.position) <= step:
                self.position = float(target)
            else:
                self.position += step if speed > 0 else -step
        actual = round(self.position)
        if actual == target:
            speed = 0
        self.set_u32(XACT, actual)
        self.set_u32(XMOVE, target)
        self.set_u32(VACT, speed)
        self.reg[MOTOR_IS_GET_HOME] = 4 if self.homed else 0
        self.reg[MOTOR_IS_GET_POS] = 2 if not self.homed else (0 if actual != target else 4)
        self.set_float(REAL_XACT, actual / STEPS_PER_REVOLUTION)
        self.set_float(REAL_XMOVE, target / STEPS_PER_REVOLUTION)
        self.set_float(REAL_VACT, speed / STEPS_PER_REVOLUTION)
        self.set_float(REAL_MOTOR_HOME, 1.0 if self.homed else 0.0)

    def read_registers(self, start, count):
        if count < 1 or start + count > REGISTERS:
            raise ModbusError(2)
        return self.reg[start:start + count]

    def write_registers(self, start, values):
        if start + len(values) > REGISTERS:
            raise ModbusError(2)
        self.reg[start:start + len(values)] = values
        written = range(start, start + len(values))
        if HOME in written or HOME + 1 in written:
            self.reg[HOME] = self.reg[HOME + 1] = 0   # a command, not a stored value
            self.homed, self.position = True, 0.0
            self.set_target(0)
        if REAL_XDEST in written or REAL_XDEST + 1 in written:
            self.set_target(round(self.float(REAL_XDEST) * STEPS_PER_REVOLUTION))
        elif XDEST in written or XDEST + 1 in written:
            self.set_target(self.i32(XDEST))

    def write_coil(self, coil, value):
        if value not in (0x0000, 0xFF00):
            raise ModbusError(3)
        if coil == COIL_DISABLE:
            self.enabled = False
        elif coil == COIL_ENABLE:
            self.enabled = True
        elif coil in (COIL_STOP, COIL_RESET):
            self.set_target(round(self.position))
            if coil == COIL_RESET:
                self.homed = False
        elif coil in self.outputs:
            self.outputs[coil] = value == 0xFF00
        else:
            raise ModbusError(2)

    def read_inputs(self, start, count):
        if count < 1 or start < INPUTS or start + count > INPUTS + 8:
            raise ModbusError(2)
        home1 = self.homed and round(self.position) == 0
        return (home1 << 2) >> (start - INPUTS) & ((1 << count) - 1)


def answer(drives, frame):
    """Returns the reply to one request frame, or None where no reply is due."""
    if len(frame) < 4 or crc16(frame[:-2]) != frame[-2] | frame[-1] << 8:
        print("bad frame, no reply:", frame.hex(), flush=True)
        return None
    address, function, body = frame[0], frame[1], frame[2:-2]
    drive = drives.get(address)
    first, second = struct.unpack(">HH", body[:4]) if len(body) >= 4 else (0, 0)
    values = []
    if function == 16:
        values = list(struct.unpack(">%dH" % (len(body[5:]) // 2), body[5:]))
    print("address=%d function=%d register=%d values=%s%s" % (
        address, function, first, values or second, "" if drive else " (no drive)"), flush=True)
    if drive is None:
        return None
    drive.run()
    try:
        if function == 3:
            data = drive.read_registers(first, second)
            reply = bytes([address, 3, 2 * len(data)]) + struct.pack(">%dH" % len(data), *data)
        elif function == 16:
            drive.write_registers(first, values)
            reply = frame[:6]
        elif function == 5:
            drive.write_coil(first, second)
            reply = frame[:6]
        elif function == 2:
            reply = bytes([address, 2, 1, drive.read_inputs(first, second)])
        else:
            raise ModbusError(1)
        drive.run()
    except ModbusError as error:
        reply = bytes([address, function | 0x80, error.args[0]])
    crc = crc16(reply)
    return reply + bytes([crc & 0xFF, crc >> 8])


def main():
    if len(sys.argv) < 3:
        sys.exit("usage: tsic184.py LINK ADDRESS...")
    link = sys.argv[1]
    drives = {int(a): Drive() for a in sys.argv[2:]}
    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    print("TSIC184 stand-in: drives %s on %s" % (sorted(drives), link), flush=True)
    frame = b""
    try:
        while True:
            # A request ends where the line falls silent, as RTU frames do.
            ready, _, _ = select.select([master], [], [], 0.01 if frame else None)
            if ready:
                frame += os.read(master, 512)
                continue
            reply = answer(drives, frame)
            frame = b""
            if reply:
                os.write(master, reply)
    finally:
        os.remove(link)


if __name__ == "__main__":
    main()
