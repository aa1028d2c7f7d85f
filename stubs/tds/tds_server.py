#!/usr/bin/env python3
"""Stand-in for the SQL Server that holds the dpm database (V8_dpm) used by Uploader/src/OrderMaker.cs.

A small TDS 7.4 server (MS-TDS) on 127.0.0.1:14330 that executes the statements it gets on sqlite3
(file $TDS_DB, default /tmp/jalvivik-dpm.db, created from schema.sql beside this file).
It speaks just what Mono's System.Data.SqlClient sends: PRELOGIN (no encryption), LOGIN7, SQL batch,
RPC sp_executesql with GUID/NVARCHAR/INT/DECIMAL/DATETIME parameters, and transaction begin/commit/rollback.
Errors of a statement come back as an ERROR token, so the client throws a SqlException.
"""
import datetime, decimal, os, re, socketserver, sqlite3, struct, sys, uuid

HOST, PORT = "127.0.0.1", int(os.environ.get("TDS_PORT", "14330"))
DB = os.environ.get("TDS_DB", "/tmp/jalvivik-dpm.db")
SCHEMA = os.path.join(os.path.dirname(os.path.abspath(__file__)), "schema.sql")
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # SQL_Latin1_General_CP1_CI_AS
EPOCH = datetime.datetime(1900, 1, 1)


class SqlError(Exception):
    def __init__(self, number, text):
        super().__init__(text)
        self.number = number


def u16(s):
    return s.encode("utf-16-le")


def b_varchar(s):
    return bytes([len(s)]) + u16(s)


def us_varchar(s):
    return struct.pack("<H", len(s)) + u16(s)


def envchange(kind, new, old):
    body = bytes([kind, len(new)]) + new + bytes([len(old)]) + old
    return b"\xe3" + struct.pack("<H", len(body)) + body


def done(token=0xFD, status=0, count=None, cmd=0):
    """DONE/DONEPROC/DONEINPROC; cmd 0xC1 (SELECT) or 0xC3 (INSERT, any other statement: its count is 'rows affected')."""
    if count is not None:
        status |= 0x10
    return bytes([token]) + struct.pack("<HHQ", status, cmd, count or 0)


def error(number, text):
    body = struct.pack("<iBB", number, 1, 16) + us_varchar(text) + b_varchar("tds_server") + b_varchar("") + struct.pack("<i", 1)
    return b"\xaa" + struct.pack("<H", len(body)) + body


class Reader:
    def __init__(self, data):
        self.d, self.p = data, 0

    def take(self, n):
        v = self.d[self.p:self.p + n]
        self.p += n
        return v

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))[0]

    def skip_all_headers(self):
        self.take(self.unpack("<I") - 4)

    def param(self):
        """One RPC parameter: (name, status flags, Python value)."""
        name = self.take(self.unpack("B") * 2).decode("utf-16-le")
        flags, tp = self.unpack("B"), self.unpack("B")
        if tp == 0xE7:  # NVARCHAR
            maxlen = self.unpack("<H")
            self.take(5)
            if maxlen == 0xFFFF:  # PLP: total length, chunks, terminator
                total, chunks = self.unpack("<Q"), b""
                while total != 0xFFFFFFFFFFFFFFFF:
                    n = self.unpack("<I")
                    if n == 0:
                        break
                    chunks += self.take(n)
                return name, flags, None if total == 0xFFFFFFFFFFFFFFFF else chunks.decode("utf-16-le")
            n = self.unpack("<H")
            return name, flags, None if n == 0xFFFF else self.take(n).decode("utf-16-le")
        if tp in (0x24, 0x26, 0x6F, 0x6D, 0x68):  # GUIDN, INTN, DATETIMN, FLOATN, BITN
            self.take(1)
            raw = self.take(self.unpack("B"))
            if not raw:
                return name, flags, None
            if tp == 0x24:
                return name, flags, str(uuid.UUID(bytes_le=raw))
            if tp == 0x6D:
                return name, flags, struct.unpack("<d" if len(raw) == 8 else "<f", raw)[0]
            if tp == 0x6F:
                days, ticks = struct.unpack("<iI", raw)
                t = EPOCH + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3))
                return name, flags, t.strftime("%Y-%m-%d %H:%M:%S.") + "%03d" % (t.microsecond // 1000)
            return name, flags, int.from_bytes(raw, "little", signed=tp == 0x26)
        if tp in (0x6A, 0x6C):  # DECIMALN, NUMERICN
            self.take(2)
            scale = self.unpack("B")
            raw = self.take(self.unpack("B"))
            if not raw:
                return name, flags, None
            v = decimal.Decimal(int.from_bytes(raw[1:], "little")).scaleb(-scale)
            return name, flags, str(v if raw[0] == 1 else -v)
        raise SqlError(8016, "Unsupported parameter type 0x%02X for %s" % (tp, name))


def translate(sql):
    """T-SQL that sqlite does not know: DATEDIFF(day, a, b)."""
    return re.sub(r"DATEDIFF\(\s*day\s*,\s*([^,()]+?)\s*,\s*([^,()]+?)\s*\)",
                  r"CAST(julianday(date(\2)) - julianday(date(\1)) AS INTEGER)", sql, flags=re.I)


def column(values):
    """TYPE_INFO and value encoder for one result column, chosen from its values."""
    present = [v for v in values if v is not None]
    if present and all(isinstance(v, int) for v in present):
        n = 4 if all(-2**31 <= v < 2**31 for v in present) else 8
        return bytes([0x26, n]), lambda v: b"\x00" if v is None else bytes([n]) + v.to_bytes(n, "little", signed=True)
    if present and all(isinstance(v, (int, float)) for v in present):
        return bytes([0x6D, 8]), lambda v: b"\x00" if v is None else b"\x08" + struct.pack("<d", v)
    return (b"\xe7" + struct.pack("<H", 8000) + COLLATION,
            lambda v: b"\xff\xff" if v is None else struct.pack("<H", len(u16(str(v)))) + u16(str(v))[:8000])


class Handler(socketserver.BaseRequestHandler):
    def recv_message(self):
        data = b""
        while True:
            head = self.recv_exact(8)
            if head is None:
                return None, None
            kind, status, length = struct.unpack(">BBH", head[:4])
            data += self.recv_exact(length - 8) or b""
            if status & 1:
                return kind, data

    def recv_exact(self, n):
        buf = b""
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                return None
            buf += chunk
        return buf

    def send(self, payload, kind=0x04):
        size, pid = 4096 - 8, 1
        for i in range(0, max(len(payload), 1), size):
            part = payload[i:i + size]
            last = i + size >= len(payload)
            self.request.sendall(struct.pack(">BBHHBB", kind, 1 if last else 0, len(part) + 8, 0, pid & 0xFF, 0) + part)
            pid += 1

    def handle(self):
        self.db = sqlite3.connect(DB, isolation_level=None, timeout=10)
        self.tran = 0
        try:
            while True:
                kind, data = self.recv_message()
                if kind is None:
                    break
                self.send(self.answer(kind, data))
        finally:
            if self.db.in_transaction:
                self.db.execute("ROLLBACK")
            self.db.close()

    def answer(self, kind, data):
        if kind == 0x12:  # PRELOGIN: version, encryption not supported, no instance, no MARS
            opts = [(0, struct.pack(">IH", 0x0B000000, 0)), (1, b"\x02"), (2, b"\x00"), (4, b"\x00")]
            off, head, body = 5 * len(opts) + 1, b"", b""
            for tok, val in opts:
                head += struct.pack(">BHH", tok, off + len(body), len(val))
                body += val
            return head + b"\xff" + body
        if kind == 0x10:  # LOGIN7
            ack = b"\x01" + bytes([0x74, 0, 0, 4]) + b_varchar("tds_server") + bytes([11, 0, 0, 0])
            return envchange(7, COLLATION, b"") + b"\xad" + struct.pack("<H", len(ack)) + ack + done()
        if kind == 0x06:  # ATTENTION
            return done(status=0x20)
        r = Reader(data)
        try:
            if kind == 0x0E:
                return self.transaction(r)
            if kind == 0x01:  # SQL batch
                r.skip_all_headers()
                return self.execute(r.d[r.p:].decode("utf-16-le"), {})
            if kind == 0x03:
                return self.rpc(r)
            raise SqlError(50000, "Unsupported TDS message 0x%02X" % kind)
        except SqlError as e:
            return error(e.number, str(e)) + done(status=0x02)
        except sqlite3.Error as e:
            return error(50000, str(e)) + done(status=0x02)

    def transaction(self, r):
        r.skip_all_headers()
        request = r.unpack("<H")
        if request == 5:  # TM_BEGIN_XACT
            self.db.execute("BEGIN")
            self.tran += 1
            return envchange(8, struct.pack("<Q", self.tran), b"") + done()
        if request in (7, 8):  # TM_COMMIT_XACT, TM_ROLLBACK_XACT
            if self.db.in_transaction:
                self.db.execute("COMMIT" if request == 7 else "ROLLBACK")
            return envchange(9 if request == 7 else 10, b"", struct.pack("<Q", self.tran)) + done()
        raise SqlError(50000, "Unsupported transaction request %d" % request)

    def rpc(self, r):
        r.skip_all_headers()
        proc = r.unpack("<H")
        if proc == 0xFFFF:
            proc = r.unpack("<H")
        else:
            proc = r.take(proc * 2).decode("utf-16-le").lower()
        if proc not in (10, "sp_executesql"):
            raise SqlError(2812, "Could not find stored procedure '%s'." % proc)
        r.take(2)
        params = []
        while r.p < len(r.d):
            params.append(r.param())
        stmt, decl = params[0][2], params[1][2] if len(params) > 1 else ""
        args = {}
        for name, flags, value in params[2:]:
            if flags & 0x02:  # default value flag: the caller's parameter had no value
                raise SqlError(8178, "The parameterized query '(%s)%s' expects the parameter '%s', which was not supplied."
                               % (decl, stmt, name))
            args[name.lstrip("@")] = value
        return self.execute(stmt, args, 0xFF) + struct.pack("<Bi", 0x79, 0) + done(0xFE)

    def execute(self, sql, args, token=0xFD):
        cur = self.db.execute(translate(sql), args)
        out = b""
        if cur.description:
            rows = cur.fetchall()
            cols = [column([row[i] for row in rows]) for i in range(len(cur.description))]
            out = b"\x81" + struct.pack("<H", len(cols))
            for (info, _), desc in zip(cols, cur.description):
                out += struct.pack("<IH", 0, 1) + info + b_varchar(desc[0])
            for row in rows:
                out += b"\xd1" + b"".join(enc(v) for (_, enc), v in zip(cols, row))
            return out + done(token, 0x01 if token == 0xFF else 0, len(rows), 0xC1)
        return done(token, 0x01 if token == 0xFF else 0, max(cur.rowcount, 0), 0xC3)


def main():
    con = sqlite3.connect(DB)
    with open(SCHEMA, encoding="utf-8") as f:
        con.executescript(f.read())
    con.close()
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    with socketserver.ThreadingTCPServer((HOST, PORT), Handler) as server:
        print("tds_server on %s:%d, db %s" % (HOST, PORT, DB), flush=True)
        server.serve_forever()


if __name__ == "__main__":
    sys.exit(main())
