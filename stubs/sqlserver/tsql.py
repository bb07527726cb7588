# Stand-in for Microsoft SQL Server, used for development and tests only (no SQL Server here).
# Runs the T-SQL the application sends on SQLite: tokenizer, statement splitter, translator and a
# small interpreter for batches and stored procedures (DECLARE/SET, IF/ELSE, BEGIN..END, EXEC,
# dynamic SQL, # and ## temp tables, transactions). Results go to an `out` object (tds_server.py).
import datetime as dt
import decimal
import os
import re
import sqlite3
import zlib


class SqlError(Exception):
    def __init__(self, msg, number=50000, cls=16):
        super().__init__(msg)
        self.msg, self.number, self.cls = msg, number, cls


class Return(Exception):
    pass


# ---------------------------------------------------------------- tokens: (kind, text, position)
TOKEN = re.compile(r"""(?P<ws>\s+|--[^\n]*|/\*.*?\*/)|(?P<s>[Nn]?'(?:[^']|'')*')
 |(?P<q>\[(?:[^\]]|\]\])*\]|"(?:[^"]|"")*")|(?P<v>@@?[\w#$@]*)
 |(?P<n>0[xX][0-9A-Fa-f]*|(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?)|(?P<w>[^\W\d][\w#$@]*|\#+[\w#$@]*)
 |(?P<o><>|!=|>=|<=|\+=|-=|\*=|/=|.)""", re.S | re.X)
STMT = {'SELECT', 'INSERT', 'UPDATE', 'DELETE', 'SET', 'DECLARE', 'EXEC', 'EXECUTE', 'DROP', 'CREATE',
        'ALTER', 'TRUNCATE', 'IF', 'BEGIN', 'END', 'ELSE', 'WHILE', 'RETURN', 'PRINT', 'COMMIT',
        'ROLLBACK', 'USE'}
HINTS = {'NOLOCK', 'READUNCOMMITTED', 'ROWLOCK', 'UPDLOCK', 'HOLDLOCK', 'READPAST', 'TABLOCK', 'XLOCK'}
ENDCAT = {'AND', 'OR', 'WHEN', 'THEN', 'ELSE', 'END', 'FROM', 'WHERE', 'AS', 'ON', 'SELECT', 'IS', 'IN',
          'LIKE', 'NOT', 'BETWEEN', 'SET', 'VALUES', 'ORDER', 'GROUP', 'HAVING', 'UNION', ',', '=', '<',
          '>', '<>', '!=', '<=', '>='}
CHARTYPES = {'CHAR', 'VARCHAR', 'NCHAR', 'NVARCHAR', 'TEXT', 'NTEXT', 'SYSNAME', 'UNIQUEIDENTIFIER'}


def tokens(text):
    out = []
    for m in TOKEN.finditer(text):
        k, v = m.lastgroup, m.group()
        if k == 's':
            v = v[v.index("'") + 1:-1].replace("''", "'")
        elif k == 'q':
            v = v[1:-1].replace(']]', ']') if v[0] == '[' else v[1:-1].replace('""', '"')
        if k != 'ws':
            out.append((k, v, m.start()))
    return out


def up(t):
    return t[1].upper() if t and t[0] == 'w' else None


def is_op(t, v):
    return t[0] == 'o' and t[1] == v


def match(t, i):
    """Index of the parenthesis closing the one at t[i]."""
    d = 0
    for j in range(i, len(t)):
        if t[j][0] == 'o':
            d += (t[j][1] == '(') - (t[j][1] == ')')
            if d == 0:
                return j
    raise SqlError("Incorrect syntax near '('.", 102)


def split(t):
    """Split at commas outside parentheses."""
    parts, cur, d = [], [], 0
    for x in t:
        if x[0] == 'o':
            d += (x[1] == '(') - (x[1] == ')')
            if d == 0 and x[1] == ',':
                parts, cur = parts + [cur], []
                continue
        cur.append(x)
    return parts + [cur]


def find(t, words, start=0):
    """Index of the first bare word or operator of `words` outside parentheses, from start; -1 if none."""
    d = 0
    for j in range(max(start, 0), len(t)):
        d += is_op(t[j], '(') - is_op(t[j], ')')
        if d == 0 and (up(t[j]) or t[j][0] == 'o' and t[j][1]) in words:
            return j
    return -1


def typestr(t):
    return ''.join(x[1].upper() if x[0] == 'w' else x[1] for x in t)


def quote(s):
    return "'" + str(s).replace("'", "''") + "'"


def qid(s):
    return '"' + s.replace('"', '""') + '"'


def tname(name):
    """SQLite name of a table: ##global in the attached tempdb, #local in the session's temp schema."""
    return ('tempdb.' if name[:2] == '##' else 'temp.' if name[:1] == '#' else '') + qid(name)


# ---------------------------------------------------------------- statement structure
def scan(t, i, head=None):
    """End of a statement: the next statement keyword or ';' outside parentheses and CASE."""
    d = case = 0
    seen_set = seen_sel = False
    while i < len(t):
        x, u = t[i], up(t[i])
        if x[0] == 'o':
            d += (x[1] == '(') - (x[1] == ')')
            if d == 0 and x[1] == ';':
                return i
        elif d == 0 and u:
            if u == 'CASE':
                case += 1
            elif u == 'END' and case:
                case -= 1
            elif u == 'VALUES':
                seen_sel = True
            elif u in STMT and not (case and u == 'ELSE'):
                if u == 'SELECT' and up(t[i - 1]) in ('UNION', 'ALL', 'EXCEPT', 'INTERSECT'):
                    pass
                elif u in ('SELECT', 'EXEC', 'EXECUTE') and head == 'INSERT' and not seen_sel:
                    seen_sel = True  # INSERT ... SELECT
                elif u == 'SET' and head == 'UPDATE' and not seen_set:
                    seen_set = True
                else:
                    return i
        i += 1
    return i


def parse(t):
    out, i = [], 0
    while i < len(t):
        s, i = stmt(t, i)
        out += [s] if s else []
    return out


def stmt(t, i):
    """One statement from t[i]: ('IF', cond, then, else), ('BLOCK', [..]) or ('SQL', tokens)."""
    u, nu = up(t[i]), up(t[i + 1]) if i + 1 < len(t) else None
    if is_op(t[i], ';'):
        return None, i + 1
    if u == 'IF':
        j = scan(t, i + 1)
        if j >= len(t):
            raise SqlError("Incorrect syntax near the end of the batch.", 102)
        body, j = stmt(t, j)
        k = j
        while k < len(t) and is_op(t[k], ';'):
            k += 1
        els = None
        if k < len(t) and up(t[k]) == 'ELSE':
            els, j = stmt(t, k + 1)
        return ('IF', t[i + 1:scan(t, i + 1)], body, els), j
    if u == 'BEGIN' and nu not in ('TRAN', 'TRANSACTION'):
        body, j = [], i + 1
        while j < len(t) and up(t[j]) != 'END':
            s, j = stmt(t, j)
            body += [s] if s else []
        if j >= len(t):
            raise SqlError("Incorrect syntax near the end of the batch: BEGIN without END.", 102)
        return ('BLOCK', body), j + 1
    if u in ('CREATE', 'ALTER') and nu in ('PROC', 'PROCEDURE'):
        return ('SQL', t[i:]), len(t)
    if u in ('END', 'ELSE', 'WHILE') or t[i][0] != 'w':
        raise SqlError("Incorrect syntax near '%s'." % t[i][1], 102)
    j = scan(t, i + 1, u)
    return ('SQL', t[i:j]), j


def select_list(t):
    """(start, end, items) of the column list of the SELECT at t[0]."""
    i = 1
    while up(t[i]) in ('DISTINCT', 'ALL'):
        i += 1
    if up(t[i]) == 'TOP':
        i = match(t, i + 1) + 1 if is_op(t[i + 1], '(') else i + 2
        i += up(t[i] if i < len(t) else None) == 'PERCENT'
    e = find(t, {'INTO', 'FROM', 'WHERE', 'GROUP', 'HAVING', 'ORDER', 'UNION', 'EXCEPT', 'OPTION', ';'}, i)
    e = len(t) if e < 0 else e
    return i, e, split(t[i:e])


def item_info(it):
    """(alias or None, expression tokens, is a plain column reference) of a select-list item."""
    if len(it) >= 3 and it[0][0] in 'wq' and is_op(it[1], '='):
        return it[0][1], it[2:], False
    if len(it) >= 2 and it[-1][0] in 'wq' and up(it[-1]) not in ('END', 'NULL'):
        if up(it[-2]) == 'AS':
            return it[-1][1], it[:-2], False
        if it[-2][0] in 'wqsnv' or is_op(it[-2], ')'):
            return it[-1][1], it[:-1], False
    return None, it, up(it[-1]) != 'NULL' and all(x[0] in 'wq' or is_op(x, '.') or is_op(x, '*') for x in it)


def hint_of(e):
    """Declared type of a select item that is CAST/CONVERT/COUNT/... at its top level."""
    u = up(e[0]) if e else None
    if u and len(e) > 1 and is_op(e[1], '(') and match(e, 1) == len(e) - 1:
        if u == 'CAST':
            return typestr(e[max(j for j, x in enumerate(e) if up(x) == 'AS') + 1:-1])
        if u == 'CONVERT':
            return typestr(split(e[2:-1])[0])
        if u in ('COUNT', 'DATEPART', 'YEAR', 'MONTH', 'DAY', 'LEN', 'OBJECT_ID'):
            return 'INT'
        if u in ('GETDATE', 'DATEADD'):
            return 'DATETIME'
    return None


# ---------------------------------------------------------------- values and types
DATE_FORMATS = ('%Y-%m-%d %H:%M:%S.%f', '%Y-%m-%d %H:%M:%S', '%Y-%m-%d %H:%M', '%Y-%m-%d', '%Y%m%d',
                '%Y%m%d %H:%M:%S')
FULL_DATE = re.compile(r'\d{4}-\d\d-\d\d \d\d:\d\d:\d\d(\.\d+)?')


def pdate(v):
    if v is None or isinstance(v, dt.datetime):
        return v
    if isinstance(v, (int, float)):
        return dt.datetime(1900, 1, 1) + dt.timedelta(days=v)
    s = str(v).strip().replace('T', ' ').replace('/', '-')
    for f in DATE_FORMATS:
        try:
            return dt.datetime.strptime(s, f)
        except ValueError:
            pass
    return None


def fdate(d):
    """Stored form of a datetime: only the date at midnight, so that text order is time order."""
    if d is None or not (d.hour or d.minute or d.second or d.microsecond):
        return d and d.strftime('%Y-%m-%d')
    ms = min(999, round(d.microsecond / 1000))
    return d.strftime('%Y-%m-%d %H:%M:%S') + ('.%03d' % ms if ms else '')


def num(v):
    if isinstance(v, (int, float)) or v is None:
        return v
    try:
        return int(str(v).strip())
    except ValueError:
        try:
            return float(str(v).strip())
        except ValueError:
            raise SqlError("Conversion failed when converting the varchar value '%s' to a number." % v, 245)


def text(v):
    if isinstance(v, float):
        return str(int(v)) if v.is_integer() and abs(v) < 1e15 else repr(v)
    return '0x' + v.hex().upper() if isinstance(v, bytes) else str(v)


def ptype(s):
    """Column type from declared type text: ('int',) ('bigint',) ('bit',) ('float',) ('decimal', p, s)
    ('datetime',) ('str', decl); None if unknown."""
    m = s and re.match(r'\s*([A-Za-z]+)\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+))?\s*\))?', s)
    b = m and m.group(1).upper()
    if not b:
        return None
    if b in ('DECIMAL', 'NUMERIC'):
        return ('decimal', int(m.group(2) or 18), int(m.group(3) or 0))
    if b in CHARTYPES:
        return ('str', s)
    return {'INT': ('int',), 'INTEGER': ('int',), 'SMALLINT': ('int',), 'TINYINT': ('int',),
            'BIGINT': ('bigint',), 'BIT': ('bit',), 'MONEY': ('decimal', 19, 4), 'FLOAT': ('float',),
            'REAL': ('float',), 'DATETIME': ('datetime',), 'DATE': ('datetime',), 'DATETIME2': ('datetime',),
            'SMALLDATETIME': ('datetime',)}.get(b)


def coltype(t, vals):
    """The type a result column goes out as: the declared/hinted type t if the values fit it, else
    one inferred from the values."""
    nn = [v for v in vals if v is not None]
    ints = all(isinstance(v, int) for v in nn)
    nums = all(isinstance(v, (int, float)) for v in nn)
    int32 = all(-2 ** 31 <= v < 2 ** 31 for v in nn) if ints else False
    k = t and t[0]
    if k in ('int', 'bigint', 'bit') and ints:
        return ('bigint',) if k == 'int' and not int32 else t
    if k == 'decimal' and nums:
        return ('decimal', min(38, max([len(str(int(abs(v)))) + t[2] for v in nn] + [t[1]])), t[2])
    if k == 'float' and nums or k == 'str':
        return t
    if k == 'datetime' and all(isinstance(v, str) and pdate(v) for v in nn):
        return t
    if not nn:
        return ('str', None)
    if ints:
        return ('int',) if int32 else ('bigint',)
    if nums:
        return ('float',)
    return ('datetime',) if all(isinstance(v, str) and FULL_DATE.fullmatch(v) for v in nn) else ('str', None)


def decl_of(t):
    if t[0] == 'str':
        return (t[1] or 'NVARCHAR(4000)') + ' COLLATE NOCASE'
    return 'DECIMAL(%d,%d)' % t[1:] if t[0] == 'decimal' else t[0].upper()


# ---------------------------------------------------------------- T-SQL functions registered in SQLite
PARTS = {'YEAR': 'year', 'YY': 'year', 'MONTH': 'month', 'MM': 'month', 'DAY': 'day', 'DD': 'day',
         'HOUR': 'hour', 'MINUTE': 'minute', 'MI': 'minute', 'SECOND': 'second', 'WEEKDAY': 'dw',
         'DAYOFYEAR': 'dy', 'QUARTER': 'q'}
SECONDS = {'day': 86400, 'dy': 86400, 'dw': 86400, 'hour': 3600, 'minute': 60, 'second': 1}  # DATEADD
STYLES = {120: '%Y-%m-%d %H:%M:%S', 121: '%Y-%m-%d %H:%M:%S.%f', 112: '%Y%m%d', 23: '%Y-%m-%d',
          111: '%Y/%m/%d', 108: '%H:%M:%S'}


def part(p):
    if str(p).upper() not in PARTS:
        raise SqlError("'%s' is not a recognized datepart option." % p, 155)
    return PARTS[str(p).upper()]


def f_datepart(p, v):
    d, p = pdate(v), part(p)
    if d is None:
        return None
    return {'dw': (d.weekday() + 1) % 7 + 1, 'dy': d.timetuple().tm_yday,
            'q': (d.month - 1) // 3 + 1}.get(p) or getattr(d, p)


def f_dateadd(p, n, v):
    d, p = pdate(v), part(p)
    if d is None or n is None:
        return None
    if p in ('year', 'month', 'q'):
        y, m = divmod(d.year * 12 + d.month - 1 + int(n) * {'year': 12, 'month': 1, 'q': 3}[p], 12)
        last = (dt.date(y + (m == 11), (m + 1) % 12 + 1, 1) - dt.timedelta(days=1)).day
        return fdate(d.replace(year=y, month=m + 1, day=min(d.day, last)))
    return fdate(d + dt.timedelta(seconds=int(n) * SECONDS[p]))



def f_convert(typ, v, style=None):
    """CAST/CONVERT: the SQLite value of v as T-SQL type typ (dates as text, with CONVERT styles)."""
    m = re.match(r'([A-Z]+)\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+))?\s*\))?', typ.upper())
    b, n, sc = m.group(1), m.group(2), m.group(3)
    t = ptype(typ)
    if v is None or not t:
        if t or v is None:
            return None
        raise SqlError("Type %s is not a defined system type." % typ, 243)
    if t[0] in ('int', 'bigint'):
        return int(num(v))
    if t[0] == 'bit':
        return int(v.strip().upper() == 'TRUE') if str(v).strip().upper() in ('TRUE', 'FALSE') else int(num(v) != 0)
    if t[0] == 'decimal':
        r = decimal.Decimal(text(num(v))).quantize(decimal.Decimal(1).scaleb(-t[2]), decimal.ROUND_HALF_UP)
        return float(r) if t[2] else int(r)
    if t[0] == 'float':
        return float(num(v))
    if t[0] == 'datetime':
        d = pdate(v)
        if d is None:
            raise SqlError('Conversion failed when converting date and/or time from character string.', 241)
        return fdate(d.replace(hour=0, minute=0, second=0, microsecond=0) if b == 'DATE' else d)
    d = pdate(v) if style is not None and isinstance(v, str) and int(style) in STYLES else None
    r = d.strftime(STYLES[int(style)])[:23 if int(style) == 121 else None] if d else text(v)
    if n and n.isdigit():
        r = r[:int(n)].ljust(int(n) if b in ('CHAR', 'NCHAR') else 0)
    return r


def objid(name, kind):
    """sysobjects.id: a stable number from the name; id % 4 tells the kind (1 table, 2 procedure)."""
    return (zlib.crc32(name.lower().encode()) & 0x0FFFFFFF) * 4 + {'U': 1, 'P': 2, 'V': 3}[kind]


def nn(f):
    return lambda *a: None if any(x is None for x in a) else f(*a)


UDFS = {
    't_getdate': (0, lambda: fdate(dt.datetime.now())),
    't_len': (1, nn(lambda v: len(text(v).rstrip(' ')))),
    't_left': (2, nn(lambda v, n: text(v)[:max(0, int(n))])),
    't_right': (2, nn(lambda v, n: text(v)[len(text(v)) - int(n):] if int(n) > 0 else '')),
    't_quotename': (1, nn(lambda v: '[' + str(v).replace(']', ']]') + ']')),
    't_datepart': (2, f_datepart), 't_dateadd': (3, f_dateadd),
    't_convert': (-1, f_convert), 't_objid': (2, objid),
    't_objname': (1, nn(lambda v: str(v).replace('..', '.').split('.')[-1].strip('[]"'))),
    't_objprop': (2, nn(lambda i, p: int({'ISUSERTABLE': 1, 'ISTABLE': 1, 'ISPROCEDURE': 2, 'ISVIEW': 3}
                                         .get(str(p).upper()) == i % 4))),
}
PLAIN = {'ISNULL': 'ifnull', 'SUBSTRING': 'substr', 'LEN': 't_len', 'LEFT': 't_left', 'RIGHT': 't_right',
         'GETDATE': 't_getdate', 'QUOTENAME': 't_quotename', 'OBJECTPROPERTY': 't_objprop',
         'SCOPE_IDENTITY': 'last_insert_rowid'}
STRFUNCS = {'LEFT', 'RIGHT', 'SUBSTRING', 'LTRIM', 'RTRIM', 'UPPER', 'LOWER', 'REPLACE', 'QUOTENAME'}
FUNCS = set(PLAIN) | STRFUNCS | {'CAST', 'CONVERT', 'YEAR', 'MONTH', 'DAY', 'DATEPART', 'DATEADD', 'OBJECT_ID'}

# Per-session views that answer the SQL Server catalog queries of the code.
SYSVIEWS = r"""
CREATE TEMP VIEW sysobjects AS SELECT name COLLATE NOCASE AS name, t_objid(name, x) AS id, x AS xtype,
  x AS type FROM (
  SELECT name, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS x FROM main.sqlite_master
   WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite\_%' ESCAPE '\' AND name NOT LIKE '\_\_%' ESCAPE '\'
  UNION ALL SELECT name, 'U' FROM tempdb.sqlite_master WHERE type = 'table' AND name LIKE '#%'
  UNION ALL SELECT name, 'U' FROM temp.sqlite_master WHERE type = 'table' AND name LIKE '#%'
  UNION ALL SELECT name, 'P' FROM main.__procs);
CREATE TEMP VIEW syscolumns AS SELECT p.name COLLATE NOCASE AS name, o.id AS id, p.cid + 1 AS colid,
  p.type AS typename FROM sysobjects o JOIN pragma_table_info(o.name) p WHERE o.xtype = 'U';
"""

ERRMAP = [(r'no such table: (?:\w+\.)?(.*)', "Invalid object name '%s'.", 208),
          (r'no such column: (.*)', "Invalid column name '%s'.", 207),
          (r'table "?([^" ]*)"? already exists', "There is already an object named '%s' in the database.", 2714),
          (r'value for binding parameter :(.*)\.', 'Must declare the scalar variable "@%s".', 137),
          (r'UNIQUE constraint failed: (.*)', "Cannot insert duplicate key in object '%s'.", 2627),
          (r'NOT NULL constraint failed: (.*)', "Cannot insert the value NULL into column '%s'; column does not "
                                                "allow nulls. INSERT fails.", 515)]


def sqlerr(e):
    for pat, msg, n in ERRMAP:
        m = re.search(pat, str(e))
        if m:
            return SqlError(msg % m.group(1), n)
    return SqlError(str(e))


def open_db(path, init=False):
    """SQLite connection for one session. Global ## temp tables live in a second file attached as
    schema tempdb (as in SQL Server), so they never wait on locks of the user tables."""
    if init:
        for suffix in ('', '-wal', '-shm'):
            if os.path.exists(path + '.tempdb' + suffix):
                os.remove(path + '.tempdb' + suffix)
    db = sqlite3.connect(path, timeout=30, isolation_level=None, check_same_thread=False)
    db.execute('ATTACH DATABASE ? AS tempdb', (path + '.tempdb',))
    for name, (n, f) in UDFS.items():
        db.create_function(name, n, f, deterministic=name != 't_getdate')
    if init:
        db.execute('PRAGMA main.journal_mode=WAL')
        db.execute('PRAGMA tempdb.journal_mode=WAL')
        db.execute('CREATE TABLE IF NOT EXISTS main.__procs (name TEXT PRIMARY KEY COLLATE NOCASE, src TEXT)')
    db.executescript(SYSVIEWS)
    return db


class NullOut:  # results of the schema files go nowhere
    def __getattr__(self, name):
        return lambda *a, **k: None


DEFAULT = object()


# ---------------------------------------------------------------- interpreter
class Session:
    """One client connection: its SQLite connection, variables, SET options, temp tables."""

    def __init__(self, path, out=None, spid=51):
        self.db, self.out, self.spid = open_db(path), out or NullOut(), spid
        self.temps, self.procs, self.desc = set(), {}, spid << 32
        self.reset_state()

    def reset_state(self):
        self.vars, self.vtypes = {}, {}
        self.fmtonly = self.browse = self.nocount = False
        self.depth = self.rowcount = self.trancount = 0

    def reset(self):  # connection reset (pool reuse) or close
        if self.db.in_transaction:
            self.db.execute('ROLLBACK')
        for name in self.temps:
            self.db.execute('DROP TABLE IF EXISTS ' + tname(name))
        self.temps.clear()
        for (name,) in self.db.execute("SELECT name FROM temp.sqlite_master WHERE type='table'").fetchall():
            self.db.execute('DROP TABLE temp.' + qid(name))
        self.reset_state()

    def close(self):
        try:
            self.reset()
        finally:
            self.db.close()

    def tran(self, op):  # BEGIN/COMMIT/ROLLBACK from T-SQL or a TDS transaction manager request
        if op == 'BEGIN':
            self.trancount += 1
            if not self.db.in_transaction:
                self.db.execute('BEGIN')
                self.desc, self.trancount = self.desc + 1, 1
                self.out.env_tran(8, self.desc)
        elif not self.db.in_transaction:
            raise SqlError('The %s TRANSACTION request has no corresponding BEGIN TRANSACTION.' % op, 3902)
        elif op == 'COMMIT' and self.trancount > 1:
            self.trancount -= 1
        else:
            self.db.execute(op)
            self.trancount = 0
            self.out.env_tran(9 if op == 'COMMIT' else 10, self.desc)

    # -- running T-SQL
    def batch(self, sql, params=None, vtypes=None):  # GO lines allowed; a new variable scope
        saved = self.vars, self.vtypes
        self.vars, self.vtypes = dict(params or {}), dict(vtypes or {})
        try:
            for part in re.split(r'^\s*GO\s*;?\s*$', sql, flags=re.M | re.I):
                for s in parse(tokens(part)):
                    self.run(s, part)
        except Return:
            pass
        finally:
            self.vars, self.vtypes = saved

    def run(self, s, src=None):
        if s[0] == 'IF':
            if self.truth(s[1]):
                self.run(s[2])
            elif s[3]:
                self.run(s[3])
        elif s[0] == 'BLOCK':
            for x in s[1]:
                self.run(x)
        else:
            r = self.statement(s[1], src)
            if r:  # (command, row count): DONE / DONEINPROC token
                self.rowcount = r[1] or 0
                self.out.done(0xFF if self.depth else 0xFD, r[0], None if self.nocount else r[1])

    def q(self, sql, many=None):
        try:
            return self.db.execute(sql, self.vars) if many is None else self.db.executemany(sql, many)
        except sqlite3.Error as e:
            raise sqlerr(e)

    def eval(self, t):
        return self.q('SELECT ' + self.tr(t)).fetchone()[0] if t else None

    def truth(self, t):
        return self.q('SELECT CASE WHEN %s THEN 1 ELSE 0 END' % self.tr(t)).fetchone()[0] == 1

    def setvar(self, name, v):
        self.vars[name] = f_convert(self.vtypes[name], v) if self.vtypes.get(name) else v

    # -- expressions
    def strvar(self, v):
        n = v[1:].lower()
        return (ptype(self.vtypes.get(n)) or 'x')[0] == 'str' or isinstance(self.vars.get(n), str)

    def var(self, v):
        n = v.lower()
        if n.startswith('@@'):
            s = {'@@rowcount': str(self.rowcount), '@@identity': 'last_insert_rowid()',
                 '@@trancount': str(self.trancount)}.get(n)
            if s is None:
                raise SqlError('Unknown system variable %s.' % v, 137)
            return s
        if n[1:] not in self.vars:
            raise SqlError('Must declare the scalar variable "%s".' % v, 137)
        return '@' + n[1:]

    def func(self, u, a):
        """SQLite text of T-SQL function u with argument token lists a, and whether it is a string."""
        if u in ('CAST', 'CONVERT'):
            if u == 'CAST':
                k = max((j for j, x in enumerate(a[0]) if up(x) == 'AS'), default=-1)
                if k < 0:
                    raise SqlError("Incorrect syntax near 'CAST'.", 102)
                ty, a = typestr(a[0][k + 1:]), [a[0][:k]]
            else:
                ty, a = typestr(a[0]), a[1:]
            return 't_convert(%s)' % ', '.join([quote(ty)] + [self.tr(x) for x in a]), \
                (ptype(ty) or 'x')[0] == 'str'
        if u in ('YEAR', 'MONTH', 'DAY'):
            return 't_datepart(%s, %s)' % (quote(u), self.tr(a[0])), False
        if u in ('DATEPART', 'DATEADD'):
            return 't_%s(%s)' % (u.lower(), ', '.join([quote(a[0][0][1])] + [self.tr(x) for x in a[1:]])), False
        if u == 'OBJECT_ID':
            return '(SELECT id FROM sysobjects WHERE name = t_objname(%s))' % self.tr(a[0]), False
        return '%s(%s)' % (PLAIN.get(u, u.lower()), ', '.join(self.tr(x) for x in a if x)), u in STRFUNCS

    def tr(self, t):
        """Translate a T-SQL token list into SQLite text."""
        out, i, n, limit, cat, prev_str = [], 0, len(t), None, False, False
        while i < n:
            k, v, u = t[i][0], t[i][1], up(t[i])
            nx = t[i + 1] if i + 1 < n else ('', '', 0)
            s, is_str = None, False
            if is_op(t[i], '('):
                j = match(t, i)
                if not all(up(x) in HINTS or is_op(x, ',') for x in t[i + 1:j]):  # (NOLOCK) dropped
                    s = '(' + self.tr(t[i + 1:j]) + ')'
                i = j + 1
            elif u == 'WITH' and is_op(nx, '(') and all(up(x) in HINTS or is_op(x, ',')
                                                        for x in t[i + 2:match(t, i + 1)]):
                i = match(t, i + 1) + 1  # WITH (NOLOCK)
            elif k in 'wq' and is_op(nx, '.') and (v.upper() == 'DBO' or i + 2 < n and is_op(t[i + 2], '.')):
                i += 2 if v.upper() == 'DBO' else 3  # dbo.x, db..x
            elif u == 'TOP' and up(t[i - 1]) in ('SELECT', 'DISTINCT', 'ALL'):
                j = match(t, i + 1) if is_op(nx, '(') else i + 1
                limit = self.tr(t[i + 2:j] if is_op(nx, '(') else [nx])
                i = j + 1 + (up(t[j + 1] if j + 1 < n else None) == 'PERCENT')
            elif k == 'w' and is_op(nx, '(') and u in FUNCS:
                j = match(t, i + 1)
                s, is_str = self.func(u, split(t[i + 2:j]) if j > i + 2 else [])
                i = j + 1
            else:
                i += 1
                if k == 's':
                    s, is_str = quote(v), True
                elif k == 'q' or k == 'w' and not re.fullmatch(r'[A-Za-z_][A-Za-z0-9_]*', v):
                    s = qid(v)
                elif k == 'v':
                    s, is_str = self.var(v), self.strvar(v)
                elif k == 'n' and v[:2].lower() == '0x':
                    s = "X'%s'" % v[2:]
                elif is_op(t[i - 1], '+'):  # + of strings is || (a string literal, variable or function next to it)
                    cat = cat or prev_str or nx[0] == 's' or nx[0] == 'v' and self.strvar(nx[1]) or \
                        up(nx) in STRFUNCS and i + 1 < n and is_op(t[i + 1], '(')
                    s = '||' if cat else '+'
                else:
                    s = v
                    cat = cat and (u or v) not in ENDCAT
            if s is not None:
                out.append(s)
                prev_str = is_str
        return ' '.join(out + (['LIMIT ' + limit] if limit else []))

    # -- statements: return (curcmd, rowcount) for a DONE token, or None
    def statement(self, t, src):
        u = up(t[0])
        if u == 'SELECT':
            return self.select(t)
        if u == 'INSERT':
            return self.dml(0xC3, 'INSERT ' + self.tr(t[1:] if up(t[1]) == 'INTO' else [('w', 'INTO', 0)] + t[1:]))
        if u == 'UPDATE':
            return self.dml(0xC5, self.update(t))
        if u in ('DELETE', 'TRUNCATE'):
            k = 2 if up(t[1]) in ('FROM', 'TABLE') else 1
            return self.dml(0xC4, 'DELETE FROM ' + self.tr(t[k:]))
        if u == 'SET':
            return self.set(t)
        if u == 'DECLARE':
            for p in split(t[1:]):
                if len(p) < 2 or p[0][0] != 'v' or up(p[1]) in ('TABLE', 'CURSOR'):
                    raise SqlError('Only scalar variables can be declared in this stand-in.', 102)
                e = find(p, {'='})
                name = p[0][1][1:].lower()
                self.vtypes[name] = typestr([x for x in p[1:e if e > 0 else len(p)] if up(x) != 'AS'])
                self.setvar(name, self.eval(p[e + 1:]) if e > 0 else None)
            return None
        if u in ('EXEC', 'EXECUTE'):
            return self.exec(t[1:])
        if u in ('CREATE', 'ALTER'):
            return self.create(t, src, u == 'ALTER')
        if u == 'DROP':
            return self.drop(t)
        if u in ('BEGIN', 'COMMIT', 'ROLLBACK'):
            return self.tran(u)
        if u == 'RETURN':
            raise Return(self.eval(t[1:]) if len(t) > 1 else 0)
        if u in ('PRINT', 'USE'):
            return None
        raise SqlError("Incorrect syntax near '%s' (not supported by this stand-in)." % t[0][1], 102)

    def dml(self, cmd, sql):
        return None if self.fmtonly else (cmd, self.q(sql).rowcount)

    def set(self, t):
        if t[1][0] == 'v':  # SET @v = expr   (or +=, -= ...)
            name, op, e = t[1][1][1:].lower(), t[2][1], t[3:]
            if name not in self.vars:
                raise SqlError('Must declare the scalar variable "%s".' % t[1][1], 137)
            if op != '=':
                e = [t[1], ('o', op[0], 0), ('o', '(', 0)] + e + [('o', ')', 0)]
            self.setvar(name, self.eval(e))
        elif up(t[1]) in ('FMTONLY', 'NO_BROWSETABLE', 'NOCOUNT'):  # other SET options are ignored
            setattr(self, {'FMTONLY': 'fmtonly', 'NO_BROWSETABLE': 'browse', 'NOCOUNT': 'nocount'}[up(t[1])],
                    up(t[-1]) == 'ON')
        return None

    def select(self, t):
        a, e, items = select_list(t)
        into = None
        if e < len(t) and up(t[e]) == 'INTO':
            k = e + 1
            while k + 1 < len(t) and is_op(t[k + 1], '.'):
                k += 2
            into, t = t[k][1], t[:e] + t[k + 1:]
        hints, new = {}, []
        for n, it in enumerate(items):
            alias, ex, plain = item_info(it)
            if alias is None and (not plain or it[-1][0] in 'wq'):  # named as typed, as SQL Server does
                alias = it[-1][1] if plain else '__c%d' % n  # __c: no name
            if alias is not None:  # alias = x and x alias become x AS alias
                it, hints[alias.lower()] = ex + [('w', 'AS', 0), ('q', alias, 0)], hint_of(ex)
            new += [('o', ',', 0)] * bool(new) + it
        t = t[:a] + new + t[e:]
        sql = self.tr(t)
        if into and self.fmtonly:
            return None
        cur = self.q(sql)
        names = [d[0] for d in cur.description]
        rows = [] if self.fmtonly else cur.fetchall()
        cur.close()
        decl = self.decltypes(sql) or [None] * len(names)
        types = [coltype(ptype(hints.get(nm.lower())) or ptype(decl[i]), [r[i] for r in rows])
                 for i, nm in enumerate(names)]
        if into:
            if any(nm.startswith('__c') for nm in names):
                raise SqlError('An object or column name is missing or empty. For SELECT INTO statements, '
                               'verify each column has a name.', 1038)
            self.q('CREATE TABLE %s (%s)' % (tname(into), ', '.join('%s %s' % (qid(nm), decl_of(ty))
                                                                   for nm, ty in zip(names, types))))
            self.temps.update([into] if into[:2] == '##' else [])
            self.q('INSERT INTO %s VALUES (%s)' % (tname(into), ', '.join('?' * len(names))), rows)
            return 0xC3, len(rows)
        cols = [('' if nm.startswith('__c') else nm, ty) for nm, ty in zip(names, types)]
        self.out.result(cols, rows, self.browse_info(t, names) if self.browse else None)
        return 0xC1, None if self.fmtonly else len(rows)

    def decltypes(self, sql):
        """Declared types of the result columns of sql, read from a temporary view over it."""
        vs = re.sub(r"""('(?:[^']|'')*'|"(?:[^"]|"")*")|@\w+""", lambda m: m.group(1) or 'NULL', sql)
        try:
            self.db.execute('CREATE TEMP VIEW "__v" AS ' + vs)
            return [r[2] for r in self.db.execute('PRAGMA temp.table_info("__v")')]
        except sqlite3.Error:
            return None
        finally:
            self.db.execute('DROP VIEW IF EXISTS temp."__v"')

    def browse_info(self, t, names):
        """Browse mode (SET NO_BROWSETABLE ON, as SqlCommandBuilder asks): the base table of a
        single-table SELECT and, per result column, (is key, nullable, is identity) or None."""
        f = find(t, {'FROM'})
        w = find(t, {'WHERE', 'GROUP', 'ORDER', 'HAVING', 'UNION', 'OPTION', ';'}, f)
        refs = t[f + 1:w if w > 0 else len(t)] if f > 0 else []
        if len(refs) > 2 and is_op(refs[1], '.'):
            refs = refs[2:]
        if not refs or refs[0][0] not in 'wq' or find(refs, {'JOIN', 'ON'}) >= 0 or any(is_op(x, ',') for x in refs):
            return None
        info = {r[1].lower(): r for r in self.db.execute('PRAGMA table_info(%s)' % qid(refs[0][1]))}
        pks = [r for r in info.values() if r[5]]
        cols = [info.get(nm.lower()) for nm in names]
        return info and (refs[0][1], [r and (bool(r[5]), not r[3], len(pks) == 1 and bool(r[5]) and
                                             r[2].upper() == 'INTEGER') for r in cols])

    def update(self, t):
        """UPDATE; T-SQL's UPDATE a SET c = e FROM x a JOIN ... WHERE ... becomes
        UPDATE x SET c = __f.__c0 FROM (SELECT a.rowid __rid, e __c0 FROM x a JOIN ... WHERE ...) __f
        WHERE x.rowid = __f.__rid."""
        si, fi, wi = find(t, {'SET'}, 1), find(t, {'FROM'}, 1), find(t, {'WHERE'}, 1)
        end = fi if fi > 0 else wi if wi > 0 else len(t)
        sets = []
        for i, a in enumerate(split(t[si + 1:end])):
            k = next(j for j, x in enumerate(a) if x[0] == 'o' and x[1] in ('=', '+=', '-=', '*=', '/='))
            col, op = self.tr([a[k - 1]]), a[k][1]  # SET A.col = ...: the column without its qualifier
            rhs = self.tr(a[k + 1:]) if fi < 0 else '__f.__c%d' % i
            sets.append(('%s = %s' % (col, rhs) if op == '=' else '%s = %s %s (%s)' % (col, col, op[0], rhs),
                         a[k + 1:]))
        if fi < 0:
            return 'UPDATE %s SET %s %s' % (self.tr(t[1:si]), ', '.join(x[0] for x in sets), self.tr(t[end:]))
        target, rest, table = t[si - 1][1], t[fi + 1:], None
        for j, x in enumerate(rest):                 # the table that the target alias names
            if x[0] in 'wq' and x[1].lower() == target.lower() and not (j + 1 < len(rest) and is_op(rest[j + 1], '.')):
                prev = rest[j - 2] if up(rest[j - 1]) == 'AS' else rest[j - 1] if j else None
                table = prev[1] if prev and prev[0] in 'wq' and up(prev) not in ('JOIN', 'ON', 'FROM') else target
                break
        return 'UPDATE %s SET %s FROM (SELECT %s.rowid AS __rid, %s FROM %s) AS __f WHERE %s.rowid = __f.__rid' % (
            qid(table or target), ', '.join(x[0] for x in sets), qid(target),
            ', '.join('%s AS __c%d' % (self.tr(x[1]), i) for i, x in enumerate(sets)), self.tr(rest), qid(table or target))

    def drop(self, t):
        kind, names = up(t[1]), [p for p in split(t[2:]) if p]
        if names and up(names[0][0]) == 'IF':
            names[0] = names[0][2:]
        for p in names:
            name = p[-1][1]
            if kind in ('PROC', 'PROCEDURE'):
                gone = self.q('DELETE FROM __procs WHERE name = ?', [(name,)]).rowcount
            else:
                try:
                    self.db.execute('DROP %s %s' % (kind, qid(name)))
                    gone = True
                except sqlite3.Error:
                    gone = up(t[2]) == 'IF'
                self.temps.discard(name)
            if not gone:
                raise SqlError("Cannot drop the %s '%s', because it does not exist or you do not have "
                               "permission." % (kind.lower(), name), 3701)

    def create(self, t, src, alter):
        kind = up(t[1])
        if kind in ('PROC', 'PROCEDURE'):  # stored as source, run when called
            k = 2
            while k + 1 < len(t) and is_op(t[k + 1], '.'):
                k += 2
            name, body = t[k][1], src[t[0][2]:]
            self.parse_proc(body)
            if not alter and self.db.execute('SELECT 1 FROM sysobjects WHERE name = ?', (name,)).fetchone():
                raise SqlError("There is already an object named '%s' in the database." % name, 2714)
            self.q('INSERT OR REPLACE INTO __procs VALUES (?, ?)', [(name, body)])
            return None
        if kind != 'TABLE':
            raise SqlError('CREATE %s is not supported by this stand-in.' % kind, 102)
        p = next(j for j, x in enumerate(t) if is_op(x, '('))
        defs, ident = [], None
        for d in split(t[p + 1:match(t, p)]):
            d = [x for x in d if up(x) not in ('CLUSTERED', 'NONCLUSTERED')]
            if up(d[0]) in ('CONSTRAINT', 'PRIMARY', 'UNIQUE', 'FOREIGN', 'CHECK'):
                if not (ident and 'PRIMARY' in map(up, d)):
                    defs.append(self.tr(d))
            elif 'IDENTITY' in map(up, d):
                ident = d[0][1]
                defs.append(qid(ident) + ' INTEGER PRIMARY KEY AUTOINCREMENT')
            else:  # name type [(n)] constraints; DEFAULT f() -> (f())
                j = match(d, 2) + 1 if len(d) > 2 and is_op(d[2], '(') else 2
                typ, rest, k = typestr(d[1:j]).replace('(MAX)', ''), [], j
                while k < len(d):
                    e = match(d, k) if is_op(d[k], '(') else k + (up(d[k]) == 'COLLATE')
                    if up(d[k]) == 'DEFAULT' and k + 2 < len(d) and d[k + 1][0] == 'w' and is_op(d[k + 2], '('):
                        e = match(d, k + 2)
                        rest.append('DEFAULT (%s)' % self.tr(d[k + 1:e + 1]))
                    elif up(d[k]) != 'COLLATE':
                        rest.append(self.tr(d[k:e + 1]))
                    k = e + 1
                coll = ' COLLATE NOCASE' if (ptype(typ) or 'x')[0] == 'str' else ''  # CI collation
                defs.append(' '.join([qid(d[0][1]), typ + coll] + rest))
        name = t[p - 1][1]
        self.q('CREATE TABLE %s (%s)' % (tname(name), ', '.join(defs)))
        self.temps.update([name] if name[:2] == '##' else [])

    # -- procedures
    def parse_proc(self, src):
        """CREATE PROCEDURE source -> ([(name, original name, type, default tokens)], body statements)."""
        if src not in self.procs:
            t = tokens(src)
            k = 2
            while k + 1 < len(t) and is_op(t[k + 1], '.'):
                k += 2
            a = find(t, {'AS'}, k + 1)
            if a < 0:
                raise SqlError("Incorrect syntax near the end of CREATE PROCEDURE: AS expected.", 156)
            pt = t[k + 1:a]
            if pt and is_op(pt[0], '(') and match(pt, 0) == len(pt) - 1:
                pt = pt[1:-1]
            params = []
            for p in split(pt):
                p = p[:-1] if p and up(p[-1]) in ('OUTPUT', 'OUT') else p
                if p:
                    e = find(p, {'='})
                    params.append((p[0][1][1:].lower(), p[0][1], typestr([x for x in p[1:e if e > 0 else len(p)]
                                                                          if up(x) != 'AS']), p[e + 1:] if e > 0 else None))
            self.procs[src] = (params, parse(t[a + 1:]))
        return self.procs[src]

    def call(self, name, pos, named):
        row = self.db.execute('SELECT src FROM __procs WHERE name = ?', (name,)).fetchone()
        if not row:
            raise SqlError("Could not find stored procedure '%s'." % name, 2812)
        params, body = self.parse_proc(row[0])
        if set(named) - {p[0] for p in params} or len(pos) > len(params):
            raise SqlError('Procedure or function %s has too many arguments specified.' % name, 8144)
        args, types = {}, {}
        for i, (pn, orig, typ, default) in enumerate(params):
            v = pos[i] if i < len(pos) else named.get(pn, DEFAULT)
            if v is DEFAULT and default is None:
                raise SqlError("Procedure or function '%s' expects parameter '%s', which was not "
                               "supplied." % (name, orig), 201)
            args[pn], types[pn] = f_convert(typ, self.eval(default) if v is DEFAULT else v), typ
        saved, rc = (self.vars, self.vtypes), 0
        self.vars, self.vtypes = args, types
        self.depth += 1
        try:
            for s in body:
                self.run(s)
        except Return as r:
            rc = r.args[0] or 0
        finally:
            self.depth -= 1
            self.vars, self.vtypes = saved
        self.out.retstatus(int(rc))
        self.out.done(0xFE, 0xE0, None)
        return rc

    def executesql(self, pos, named, vtypes=None):
        """sp_executesql @stmt [, @params, values...]"""
        if not pos or pos[0] is None:
            raise SqlError("Procedure expects parameter '@statement', which was not supplied.", 201)
        decl = [p.split() for p in re.split(r',(?![^()]*\))', pos[1] or '') if p.strip()] if len(pos) > 1 else []
        params = dict(zip([d[0][1:].lower() for d in decl], pos[2:]), **named)
        types = dict({d[0][1:].lower(): ' '.join(d[1:]) for d in decl}, **(vtypes or {}))
        self.depth += 1
        try:
            self.batch(pos[0], params, types)
        finally:
            self.depth -= 1
        self.out.retstatus(0)
        self.out.done(0xFE, 0xE0, None)

    def exec(self, r):
        """EXEC (@sql) | EXEC [@rc =] proc args | EXEC sp_executesql @sql, N'@p ...', @p = ..."""
        if r and is_op(r[0], '('):
            return self.batch(self.eval(r[1:match(r, 0)]) or '')
        rcvar = None
        if len(r) > 1 and r[0][0] == 'v' and is_op(r[1], '='):
            rcvar, r = r[0][1][1:].lower(), r[2:]
        j = 1
        while j + 1 < len(r) and is_op(r[j], '.'):
            j += 2
        name = self.vars.get(r[0][1][1:].lower()) if r[0][0] == 'v' else r[j - 1][1]
        pos, named = [], {}
        for a in split(r[j:]) if j < len(r) else []:
            a = a[:-1] if a and up(a[-1]) in ('OUTPUT', 'OUT') else a
            if len(a) >= 2 and a[0][0] == 'v' and is_op(a[1], '='):
                named[a[0][1][1:].lower()] = self.arg(a[2:])
            else:
                pos.append(self.arg(a))
        if name.lower() == 'sp_executesql':
            return self.executesql(pos, named)
        rc = self.call(name, pos, named)
        if rcvar:
            self.setvar(rcvar, rc)

    def arg(self, a):
        if len(a) == 1 and up(a[0]) == 'DEFAULT':
            return DEFAULT
        if len(a) == 1 and a[0][0] == 'w' and up(a[0]) != 'NULL':  # EXEC p abc: a bare word is text
            return a[0][1]
        return self.eval(a)
