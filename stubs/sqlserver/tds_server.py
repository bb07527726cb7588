#!/usr/bin/env python3
# Stand-in for Microsoft SQL Server, used for development and tests only (no SQL Server here).
# A small TDS 7.x server on 127.0.0.1 for System.Data.SqlClient: PRELOGIN (no TLS), LOGIN7,
# SQL batches, RPC (sp_executesql and stored procedures), transaction manager requests and
# attention. The T-SQL itself is run on SQLite by tsql.py.
#   python3 tds_server.py --port 14330 --db PATH.db --user sa --password PW [sql files...]
# The sql files run only when the database file does not exist yet.
import argparse
import datetime as dt
import decimal
import itertools
import os
import select
import socket
import socketserver
import struct
import sys
import threading
import traceback

sys.path.insert(0, os.path.dirname(os.path.abspath(__file__)))
sys.dont_write_bytecode = True  # no __pycache__ in the source tree
import tsql  # noqa: E402

COLLATION = struct.pack('<IB', 0x0804 | (0x0D << 20), 0)  # Chinese_PRC_CI_AS: LCID 0x0804, CI, AS
CODECS = {0x0804: 'gbk', 0x0404: 'big5', 0x0411: 'cp932', 0x0412: 'cp949'}
DONE, DONEPROC, DONEINPROC = 0xFD, 0xFE, 0xFF
NULLABLE = {0x26: 'INT', 0x68: 'BIT', 0x6D: 'FLOAT', 0x6F: 'DATETIME', 0x6A: 'DECIMAL', 0x6C: 'DECIMAL'}
STRINGS = {0xA7: 'VARCHAR', 0xAF: 'CHAR', 0x23: 'VARCHAR', 0xE7: 'NVARCHAR', 0xEF: 'NCHAR', 0x63: 'NVARCHAR',
           0xA5: 'VARBINARY', 0xAD: 'VARBINARY', 0x22: 'VARBINARY'}
EPOCH = dt.datetime(1900, 1, 1)
DEBUG = os.environ.get('TDS_STANDIN_DEBUG')


def log(*a):
    if DEBUG:
        print(*a, file=sys.stderr, flush=True)


def bvar(s):
    b = s.encode('utf-16-le')
    return bytes([len(b) // 2]) + b


def usvar(s):
    b = s.encode('utf-16-le')
    return struct.pack('<H', len(b) // 2) + b


def declen(p):
    return 5 if p <= 9 else 9 if p <= 19 else 13 if p <= 28 else 17


class Out:
    """Collects the tokens of one response."""
    def __init__(self):
        self.b, self.last = bytearray(), -1

    def token(self, tok, body):
        self.b += bytes([tok]) + struct.pack('<H', len(body)) + body

    def env(self, typ, new, old):
        self.token(0xE3, bytes([typ]) + new + old)

    def env_tran(self, typ, desc):
        d = b'\x08' + struct.pack('<Q', desc)
        self.env(typ, d, b'\x00') if typ == 8 else self.env(typ, b'\x00', d)

    def error(self, num, text, cls=16):
        self.token(0xAA, struct.pack('<iBB', num, 1, cls) + usvar(text) + bvar('DORVITEC-SQL') +
                   bvar('') + struct.pack('<i', 1))

    def done(self, tok, cmd=0, count=None, status=0):
        self.last = len(self.b)
        self.b += struct.pack('<BHHQ', tok, status | 1 | (0x10 if count is not None else 0), cmd, count or 0)

    def retstatus(self, n):
        self.b += b'\x79' + struct.pack('<i', n)

    def finish(self, tok=DONE):
        if self.last >= 0 and self.last + 13 == len(self.b) and self.b[self.last] == tok:
            self.b[self.last + 1] &= 0xFE  # the last DONE: no more results follow
        else:
            self.b += struct.pack('<BHHQ', tok, 0, 0, 0)
        return bytes(self.b)

    def result(self, cols, rows, browse):
        wide = [ty[0] == 'str' and any(v is not None and len(enc(v)) > 8000 for v in (r[i] for r in rows))
                for i, (_, ty) in enumerate(cols)]  # over 4000 characters: nvarchar(max)
        meta = bytearray(struct.pack('<H', len(cols)))
        for i, (name, ty) in enumerate(cols):
            flags = 0x09  # nullable; 0x08: updatable (SqlClient reads (flags & 0x0B) >> 2)
            if browse and browse[1][i]:
                key, nullable, ident = browse[1][i]
                flags = int(nullable) | (0x10 if ident else 0x08)
            meta += struct.pack('<IH', 0, flags) + typeinfo(ty, wide[i]) + bvar(name)
        self.b += b'\x81' + meta
        if browse:
            table, info = browse
            self.token(0xA4, b'\x01' + usvar(table))
            self.token(0xA5, b''.join(bytes([i + 1, 1 if c else 0, (0x08 if c and c[0] else 0) |
                                             (0 if c else 0x04)]) for i, c in enumerate(info)))
        for r in rows:
            self.b += b'\xd1' + b''.join(value(ty, v, wide[i]) for i, ((_, ty), v) in enumerate(zip(cols, r)))


def typeinfo(ty, wide):
    k = ty[0]
    if k == 'str':
        return b'\xe7' + (b'\xff\xff' if wide else struct.pack('<H', 8000)) + COLLATION
    if k == 'decimal':
        return bytes([0x6A, declen(ty[1]), ty[1], ty[2]])
    return {'int': b'\x26\x04', 'bigint': b'\x26\x08', 'bit': b'\x68\x01', 'float': b'\x6d\x08',
            'datetime': b'\x6f\x08'}[k]


def enc(v):
    return tsql.text(v).encode('utf-16-le')


def value(ty, v, wide):
    k = ty[0]
    if k == 'str':
        if v is None:
            return b'\xff' * (8 if wide else 2)
        b = enc(v)
        if wide:
            return struct.pack('<QI', len(b), len(b)) + b + (b'\0\0\0\0' if b else b'')
        return struct.pack('<H', len(b)) + b
    if v is None:
        return b'\x00'
    if k == 'int':
        return b'\x04' + struct.pack('<i', v)
    if k == 'bigint':
        return b'\x08' + struct.pack('<q', v)
    if k == 'bit':
        return b'\x01' + bytes([1 if v else 0])
    if k == 'float':
        return b'\x08' + struct.pack('<d', float(v))
    if k == 'decimal':
        q = int(decimal.Decimal(tsql.text(v)).scaleb(ty[2]).to_integral_value(decimal.ROUND_HALF_UP))
        n = declen(ty[1])
        return bytes([n, 1 if q >= 0 else 0]) + abs(q).to_bytes(n - 1, 'little')
    d = tsql.pdate(v)
    ticks = round((d - d.replace(hour=0, minute=0, second=0, microsecond=0)).total_seconds() * 300)
    days = (d.date() - EPOCH.date()).days + ticks // (300 * 86400)
    return b'\x08' + struct.pack('<iI', days, ticks % (300 * 86400))


class Reader:
    def __init__(self, b, pos=0):
        self.b, self.p = b, pos

    def read(self, n):
        if self.p + n > len(self.b):
            raise tsql.SqlError('The incoming tabular data stream (TDS) protocol stream is incorrect.', 8009)
        self.p += n
        return self.b[self.p - n:self.p]

    def u(self, fmt):
        return struct.unpack('<' + fmt, self.read(struct.calcsize(fmt)))[0]

    def bvar(self):
        return self.read(2 * self.u('B')).decode('utf-16-le')

    def plp(self):
        total = self.u('Q')
        if total == 0xFFFFFFFFFFFFFFFF:
            return None
        out = bytearray()
        while True:
            n = self.u('I')
            if not n:
                return bytes(out)
            out += self.read(n)

    def typed(self):
        """TYPE_INFO and value of an RPC parameter -> (python value, T-SQL type name)."""
        t = self.u('B')
        if t in NULLABLE:  # int, bit, float, datetime, decimal
            self.u('B')
            prec, scale = (self.u('B'), self.u('B')) if t in (0x6A, 0x6C) else (0, 0)
            raw = self.read(self.u('B'))
            name = 'BIGINT' if t == 0x26 and len(raw) == 8 else 'DECIMAL(%d,%d)' % (prec, scale) if prec else NULLABLE[t]
            if not raw:
                return None, name
            n = int.from_bytes(raw, 'little', signed=True)
            if t == 0x6D:
                return struct.unpack('<d' if len(raw) == 8 else '<f', raw)[0], name
            if t == 0x6F:  # datetime: days since 1900, 1/300 s ticks
                days, ticks = struct.unpack('<iI', raw)
                return tsql.fdate(EPOCH + dt.timedelta(days=days, milliseconds=round(ticks * 10 / 3))), name
            if t in (0x6A, 0x6C):
                d = decimal.Decimal(int.from_bytes(raw[1:], 'little')).scaleb(-scale) * (1 if raw[0] else -1)
                return (float(d) if scale else int(d)), name
            return (int(raw[0] != 0) if t == 0x68 else n), name
        if t in (0x28, 0x2A, 0x2B):  # date, datetime2, datetimeoffset: [time] date(3) [offset(2)]
            scale = self.u('B') if t != 0x28 else 0
            raw = self.read(self.u('B'))
            if not raw:
                return None, 'DATETIME'
            tl = len(raw) - {0x28: 3, 0x2A: 3, 0x2B: 5}[t]
            d = dt.datetime(1, 1, 1) + dt.timedelta(days=int.from_bytes(raw[tl:tl + 3], 'little'),
                                                    seconds=int.from_bytes(raw[:tl], 'little') / 10 ** scale)
            return tsql.fdate(d + dt.timedelta(minutes=struct.unpack('<h', raw[tl + 3:])[0] if t == 0x2B else 0)), 'DATETIME'
        if t not in STRINGS:
            raise tsql.SqlError('Parameter data type 0x%02X is not supported by this stand-in.' % t, 8016)
        long = t in (0x23, 0x63, 0x22)  # text, ntext, image
        maxlen = self.u('I' if long else 'H')
        coll = self.read(5) if t not in (0xA5, 0xAD, 0x22) else None
        if maxlen == 0xFFFF and not long:  # varchar(max) etc.: partially length-prefixed
            raw = self.plp()
        else:
            n = self.u('I' if long else 'H')
            raw = None if n in (0xFFFF, 0xFFFFFFFF) else bytes(self.read(n))
        if raw is None or coll is None:
            return raw, STRINGS[t]
        if t in (0xE7, 0xEF, 0x63):
            return raw.decode('utf-16-le'), STRINGS[t]
        return raw.decode(CODECS.get(struct.unpack('<I', coll[:4])[0] & 0xFFFFF, 'cp1252'), 'replace'), STRINGS[t]


def strip_headers(b):
    n = struct.unpack('<I', b[:4])[0] if len(b) >= 4 else 0
    return b[n:] if 4 <= n <= len(b) else b


class Conn(socketserver.BaseRequestHandler):
    spids = itertools.count(51)

    def setup(self):
        self.spid, self.size, self.sess = next(Conn.spids), 4096, None

    def recv(self, n):
        b = bytearray()
        while len(b) < n:
            c = self.request.recv(n - len(b))
            if not c:
                raise EOFError
            b += c
        return bytes(b)

    def message(self):
        data, first = bytearray(), None
        while True:
            typ, status, length = struct.unpack('>BBH', self.recv(4))
            self.recv(4)
            data += self.recv(length - 8)
            first = first or (typ, status)
            if status & 1 or typ == 6:
                return first[0], first[1], bytes(data)

    def send(self, typ, data):
        step, n = self.size - 8, 0
        for i in range(0, max(len(data), 1), step):
            chunk = data[i:i + step]
            last = i + step >= len(data)
            self.request.sendall(struct.pack('>BBHHBB', typ, 1 if last else 0, len(chunk) + 8, self.spid,
                                             (n + 1) % 256, 0) + chunk)
            n += 1

    def handle(self):
        try:
            while True:
                typ, status, data = self.message()
                if typ == 0x12:
                    self.prelogin()
                elif typ == 0x10:
                    if not self.login(data):
                        return
                elif typ == 6:
                    out = Out()
                    out.done(DONE, status=0x20)
                    self.send(4, out.finish())
                elif typ in (1, 3, 0x0E) and self.sess:
                    self.run_request(typ, status, data)
                else:
                    return
        except (EOFError, ConnectionError, OSError):
            pass
        finally:
            if self.sess:
                try:
                    self.sess.close()
                except Exception:
                    traceback.print_exc()

    def prelogin(self):
        opts = [(0, bytes([11, 0]) + struct.pack('>HH', 3000, 0)), (1, b'\x02'), (2, b'\x00'),
                (3, b''), (4, b'\x00')]
        head, body, off = bytearray(), bytearray(), 5 * len(opts) + 1
        for tok, val in opts:
            head += struct.pack('>BHH', tok, off + len(body), len(val))
            body += val
        self.send(4, bytes(head) + b'\xff' + bytes(body))

    def login(self, d):
        ver, size = d[4:8], struct.unpack('<I', d[8:12])[0]

        def field(off):
            ib, cch = struct.unpack('<HH', d[off:off + 4])
            return d[ib:ib + 2 * cch]
        user = field(40).decode('utf-16-le')
        pw = bytes((((b ^ 0xA5) & 0x0F) << 4) | ((b ^ 0xA5) >> 4) for b in field(44)).decode('utf-16-le')
        db = field(68).decode('utf-16-le') or 'master'
        out = Out()
        if (user, pw) != (ARGS.user, ARGS.password):
            out.error(18456, "Login failed for user '%s'." % user, 14)
            out.done(DONE, status=2)
            self.send(4, out.finish())
            return False
        out.env(1, bvar(db), bvar('master'))
        out.env(7, b'\x05' + COLLATION, b'\x00')
        out.env(2, bvar('us_english'), bvar(''))
        out.token(0xAD, b'\x01' + ver[::-1] + bvar('Microsoft SQL Server') + bytes([11, 0, 0x0B, 0xB8]))
        new = min(max(size, 512), 32767) if size else 4096
        out.env(4, bvar(str(new)), bvar(str(self.size)))
        out.done(DONE)
        self.send(4, out.finish())
        self.size = new
        self.sess = tsql.Session(ARGS.db, spid=self.spid)
        return True

    def run_request(self, typ, status, data):
        """Runs a request on a worker thread, so that an attention packet can interrupt it."""
        res, (rd, wr) = [], os.pipe()
        th = threading.Thread(target=lambda: (res.append(self.request_(typ, status, data)), os.write(wr, b'.')))
        th.start()
        try:
            while rd not in select.select([self.request, rd], [], [])[0]:
                try:
                    typ = self.message()[0]
                except (EOFError, OSError):  # client gone: stop the query, then close
                    typ = None
                self.sess.db.interrupt()
                if typ != 6:
                    th.join()
                    raise EOFError
                res.append(None)
        finally:
            os.close(rd)
            os.close(wr)
        th.join()
        if len(res) > 1:  # attention: discard the results, acknowledge
            out = Out()
            out.done(DONE, status=0x20)
            self.send(4, out.finish())
        else:
            self.send(4, res[0])

    def request_(self, typ, status, data):
        s, out = self.sess, Out()
        s.out = out
        if status & 0x18:  # reset connection (pooled connection reused)
            s.reset()
            out.env(18, b'\x00', b'\x00')
        final = DONEPROC if typ == 3 else DONE
        try:
            data = strip_headers(data)
            if typ == 1:
                log('[%d] batch: %s' % (self.spid, data.decode('utf-16-le')))
                s.batch(data.decode('utf-16-le'))
            elif typ == 0x0E:
                self.tm(Reader(data))
            else:
                self.rpc(Reader(data))
        except tsql.SqlError as e:
            out.error(e.number, e.msg, e.cls)
            out.done(final, status=2)
        except Exception as e:  # a bug here must not kill the connection
            traceback.print_exc()
            out.error(50000, '%s: %s' % (type(e).__name__, e))
            out.done(final, status=2)
        finally:
            s.depth = 0
        return out.finish(final)

    def tm(self, r):
        req = r.u('H')
        if req == 5:
            self.sess.tran('BEGIN')
        elif req in (7, 8):
            if r.bvar():
                raise tsql.SqlError('Savepoints are not supported by this stand-in.', 6401)
            self.sess.tran('COMMIT' if req == 7 else 'ROLLBACK')
            if r.p < len(r.b) and r.u('B') & 1:  # commit/rollback and begin a new one
                self.sess.tran('BEGIN')
        else:
            raise tsql.SqlError('Transaction manager request %d is not supported by this stand-in.' % req, 8009)
        self.sess.out.done(DONE)

    def rpc(self, r):
        while r.p < len(r.b):
            n = r.u('H')
            name = {10: 'sp_executesql'}.get(r.u('H'), '?') if n == 0xFFFF else r.read(2 * n).decode('utf-16-le')
            r.u('H')
            pos, named, types = [], {}, {}
            while r.p < len(r.b) and r.b[r.p] not in (0x80, 0xFF):
                pname = r.bvar().lstrip('@').lower()
                r.u('B')
                v, tname = r.typed()
                if pname:
                    named[pname], types[pname] = v, tname
                else:
                    pos.append(v)
            log('[%d] rpc %s %r %r' % (self.spid, name, pos, named))
            if name.lower().split('.')[-1].strip('[]') == 'sp_executesql':
                if not pos and 'stmt' in named:
                    pos = [named.pop('stmt'), named.pop('params', None)]
                self.sess.executesql(pos, named, types)
            else:
                self.sess.depth = 0
                self.sess.call(name.split('.')[-1].strip('[]'), pos, named)
            if r.p < len(r.b):
                r.p += 1


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = allow_reuse_address = True


def main():
    global ARGS
    ap = argparse.ArgumentParser(description='SQL Server stand-in (TDS on SQLite) for development and tests')
    ap.add_argument('--port', type=int, default=14330)
    ap.add_argument('--db', required=True)
    ap.add_argument('--user', default='sa')
    ap.add_argument('--password', required=True)
    ap.add_argument('sql', nargs='*')
    ARGS = ap.parse_args()
    fresh = not os.path.exists(ARGS.db)
    tsql.open_db(ARGS.db, init=True).close()
    if fresh and ARGS.sql:
        s = tsql.Session(ARGS.db)
        try:
            for f in ARGS.sql:
                with open(f, encoding='utf-8-sig') as fh:
                    s.batch(fh.read())
        except (tsql.SqlError, OSError) as e:
            s.close()
            for suffix in ('', '-wal', '-shm', '.tempdb', '.tempdb-wal', '.tempdb-shm'):  # retry next time
                if os.path.exists(ARGS.db + suffix):
                    os.remove(ARGS.db + suffix)
            sys.exit('error running %s: %s' % (f, getattr(e, 'msg', e)))
        s.close()
    srv = Server(('127.0.0.1', ARGS.port), Conn)
    print('listening on 127.0.0.1:%d' % ARGS.port, flush=True)
    try:
        srv.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == '__main__':
    main()
