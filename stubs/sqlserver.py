#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server, for machines without one: a small TDS 7.4 server that hands
the SQL on to SQLite.

Usage: sqlserver.py DATA_FOLDER [USER:PASSWORD ...]   (default login: sa with an empty password)

One SQLite file per database name in DATA_FOLDER (opening a database creates its file). Listens on
port 1433 at loopback and at the address this machine's own name resolves to. No encryption, no
MARS, SQL logins only; a batch runs on SQLite, with sys.Tables read as the list of the database's
tables, name first.
"""
import os
import re
import socket
import socketserver
import sqlite3
import struct
import subprocess
import sys
import threading

PORT = 1433
PRELOGIN, LOGIN7, SQL_BATCH, REPLY = 0x12, 0x10, 0x01, 0x04
DONE_ERROR, DONE_COUNT, SELECT = 0x02, 0x10, 0xC1
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])   # Latin1_General_CI_AS
SYS_TABLES = re.compile(r"\bsys\s*\.\s*tables\b", re.IGNORECASE)
TABLE_LIST = "(SELECT name, 'USER_TABLE' AS type_desc FROM sqlite_master WHERE type = 'table')"


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def us_varchar(text):
    return struct.pack("<H", len(text)) + text.encode("utf-16-le")


def sized(data):
    return struct.pack("<H", len(data)) + data


def token(kind, body):
    return bytes([kind]) + struct.pack("<H", len(body)) + body


def done(status, rows=0, command=0):
    return b"\xFD" + struct.pack("<HHQ", status, command, rows)


def error(number, message, state=1, severity=16):
    body = struct.pack("<iBB", number, state, severity) + us_varchar(message)
    return token(0xAA, body + b_varchar("sqlserver.py") + b_varchar("") + struct.pack("<i", 1)) + done(DONE_ERROR)


def envchange(kind, new, old):
    return token(0xE3, bytes([kind]) + b_varchar(new) + b_varchar(old))


def column(values):
    """TYPE_INFO of a column and the function that writes one of its values."""
    kinds = {type(v) for v in values if v is not None}
    if kinds == {int}:
        return b"\x26\x08", lambda v: b"\x00" if v is None else b"\x08" + struct.pack("<q", v)
    if kinds == {float}:
        return b"\x6D\x08", lambda v: b"\x00" if v is None else b"\x08" + struct.pack("<d", v)
    if kinds == {bytes}:
        return b"\xA5" + struct.pack("<H", 8000), lambda v: b"\xFF\xFF" if v is None else sized(v)
    return b"\xE7" + struct.pack("<H", 8000) + COLLATION, lambda v: b"\xFF\xFF" if v is None else sized(str(v).encode("utf-16-le"))


def result(cursor):
    """COLMETADATA, ROWs and DONE of a finished statement."""
    if cursor.description is None:
        return done(DONE_COUNT, max(cursor.rowcount, 0))
    rows = cursor.fetchall()
    names = [d[0] for d in cursor.description]
    columns = [column([row[i] for row in rows]) for i in range(len(names))]
    out = b"\x81" + struct.pack("<H", len(names))
    for name, (type_info, _) in zip(names, columns):
        out += struct.pack("<IH", 0, 0x0001) + type_info + b_varchar(name)
    for row in rows:
        out += b"\xD1" + b"".join(write(v) for (_, write), v in zip(columns, row))
    return out + done(DONE_COUNT, len(rows), SELECT)


class Connection(socketserver.BaseRequestHandler):
    def read_message(self):
        kind, data, last = None, b"", False
        while not last:
            header = self.receive(8)
            if header is None:
                return None, None
            kind, last = header[0], header[1] & 0x01
            data += self.receive(struct.unpack(">H", header[2:4])[0] - 8) or b""
        return kind, data

    def receive(self, count):
        data = b""
        while len(data) < count:
            chunk = self.request.recv(count - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def send(self, data):
        size = self.packet_size - 8
        for packet, start in enumerate(range(0, max(len(data), 1), size)):
            part = data[start:start + size]
            last = start + size >= len(data)
            self.request.sendall(struct.pack(">BBHHBB", REPLY, 1 if last else 0, len(part) + 8, 0, (packet + 1) % 256, 0) + part)

    def handle(self):
        self.packet_size, self.database = 4096, None
        while True:
            kind, data = self.read_message()
            if kind is None:
                break
            if kind == PRELOGIN:
                self.send(self.prelogin())
            elif kind == LOGIN7:
                reply = self.login(data)
                self.send(reply)
                if self.database is None:
                    break
            elif kind == SQL_BATCH and self.database is not None:
                self.send(self.batch(data[struct.unpack("<I", data[:4])[0]:].decode("utf-16-le")))
            else:
                self.send(error(40000, "Unsupported request type %d" % kind))
        if self.database is not None:
            self.database.close()

    def prelogin(self):
        # VERSION, ENCRYPTION (0x02: not supported), INSTOPT, THREADID, MARS (off).
        options = [(0, bytes([15, 0, 0x07, 0xD0, 0, 0])), (1, b"\x02"), (2, b"\x00"), (3, b""), (4, b"\x00")]
        offset, heads, body = 5 * len(options) + 1, b"", b""
        for option, value in options:
            heads += struct.pack(">BHH", option, offset + len(body), len(value))
            body += value
        return heads + b"\xFF" + body

    def login(self, data):
        def field(position):
            offset, length = struct.unpack_from("<HH", data, position)
            return data[offset:offset + 2 * length]
        user = field(40).decode("utf-16-le")
        password = bytes(((b ^ 0xA5) & 0x0F) << 4 | (b ^ 0xA5) >> 4 for b in field(44)).decode("utf-16-le")
        name = field(68).decode("utf-16-le") or "master"
        print("login user=%s database=%s" % (user, name), flush=True)
        if self.server.logins.get(user) != password or not re.fullmatch(r"\w+", name):
            return error(18456, "Login failed for user '%s'." % user, severity=14)
        self.database = sqlite3.connect(os.path.join(self.server.folder, name + ".sqlite"), isolation_level=None)
        self.packet_size = struct.unpack_from("<I", data, 8)[0] or 4096
        loginack = token(0xAD, b"\x01" + bytes([0x74, 0, 0, 4]) + b_varchar("sqlserver.py") + bytes([15, 0, 0x07, 0xD0]))
        return envchange(1, name, "master") + envchange(4, str(self.packet_size), "4096") + loginack + done(0)

    def batch(self, text):
        print("batch: " + text, flush=True)
        cursor, text = self.database.cursor(), SYS_TABLES.sub(TABLE_LIST, text)
        try:
            try:
                cursor.execute(text)
            except sqlite3.Warning:   # more than one statement: they give no rows
                cursor.executescript(text)
            return result(cursor)
        except sqlite3.Error as e:
            return error(50000, str(e))


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    if len(sys.argv) < 2:
        sys.exit("usage: sqlserver.py DATA_FOLDER [USER:PASSWORD ...]")
    folder = sys.argv[1]
    os.makedirs(folder, exist_ok=True)
    logins = dict(login.split(":", 1) for login in sys.argv[2:]) or {"sa": ""}
    # Mono resolves the machine's own name to the addresses of its interfaces, which hostname -I lists.
    addresses = {"127.0.0.1"} | {info[4][0] for info in socket.getaddrinfo(socket.gethostname(), PORT, socket.AF_INET, socket.SOCK_STREAM)}
    addresses |= {a for a in subprocess.run(["hostname", "-I"], capture_output=True, text=True).stdout.split() if ":" not in a}
    servers = []
    for address in sorted(addresses):
        server = Server((address, PORT), Connection)
        server.folder, server.logins = folder, logins
        servers.append(server)
        threading.Thread(target=server.serve_forever, daemon=True).start()
    print("SQL Server stand-in: port %d at %s, databases in %s" % (PORT, ", ".join(sorted(addresses)), folder), flush=True)
    threading.Event().wait()


if __name__ == "__main__":
    main()
