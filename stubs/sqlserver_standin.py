#!/usr/bin/env python3
"""Stand-in for SQL Server: a small TDS 7.4 server on 127.0.0.1 that hands the SQL to SQLite.

No SQL Server can be had here. This serves what the site's System.Data.SqlClient sends:
PRELOGIN (answered without encryption), LOGIN7 (any login is taken), SQL batches and RPC
calls of sp_executesql with their parameters. The T-SQL that the site's queries and the
schema use is turned into SQLite's; every result is SQLite's, computed from the stored rows.
Column types are the schema's (tinyint, int, datetime, nvarchar); a computed column takes
int for a whole number and datetime for a value in the form this server stores times in.

    python3 stubs/sqlserver_standin.py --port 14330 --db FILE --schema src/App_Data/AEReporting.sql
"""
import argparse
import datetime
import re
import socketserver
import sqlite3
import struct

# Times are stored as text in this form, so that they compare in time order.
TIME_FORMAT = '%Y-%m-%d %H:%M:%S.%f'
TIME_PATTERN = re.compile(r'^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}$')
EPOCH = datetime.datetime(1900, 1, 1)
COLLATION = b'\x09\x04\xd0\x00\x34'  # SQL_Latin1_General_CP1_CI_AS
PACKET_SIZE = 4096


def store_time(value):
    return value.strftime(TIME_FORMAT)[:-3]


def parse_time(text):
    text = re.sub(r'\s*/\s*', '-', text.strip())
    for form in ('%Y-%m-%d %H:%M:%S.%f', '%Y-%m-%d %H:%M:%S', '%Y-%m-%d'):
        try:
            return datetime.datetime.strptime(text, form)
        except ValueError:
            pass
    raise ValueError('Conversion failed when converting date and/or time from character string.')


class TinyInt(int):
    """A value of a tinyint column."""


class NText(str):
    """A value of an nvarchar column."""


sqlite3.register_converter('TINYINT', lambda b: TinyInt(int(b)))
sqlite3.register_converter('INT', int)
sqlite3.register_converter('DATETIME', lambda b: parse_time(b.decode()))
sqlite3.register_converter('NVARCHAR', lambda b: NText(b.decode('utf-8')))


# ---- T-SQL functions that SQLite lacks or that behave otherwise there ----

def t_reverse(s):
    return None if s is None else s[::-1]


def t_charindex(needle, haystack, start=1):
    if needle is None or haystack is None:
        return None
    return haystack.find(needle, max(int(start), 1) - 1) + 1


def t_substring(s, start, length):
    # Positions before the first character count towards the length, as in T-SQL.
    if s is None or start is None or length is None:
        return None
    end = start + length
    return s[max(start, 1) - 1:max(end - 1, 0)]


def t_str(number, length=10):
    if number is None:
        return None
    text = str(int(round(float(number))))
    return text.rjust(length) if len(text) <= length else '*' * length


def t_datepart(index):
    return lambda value: None if value is None else int(re.split(r'[- :]', value)[index])


def t_datetime(value):
    return None if value is None else store_time(parse_time(str(value)))


# ---- T-SQL to SQLite ----

LITERAL = re.compile(r"('(?:[^']|'')*')")


def split_statements(sql):
    statements, current = [], ''
    for part in LITERAL.split(sql):
        if part.startswith("'"):
            current += part
            continue
        pieces = part.split(';')
        for piece in pieces[:-1]:
            statements.append(current + piece)
            current = ''
        current += pieces[-1]
    statements.append(current)
    return [s for s in statements if s.strip()]


def replace_cast_datetime(sql):
    """CAST(x AS DateTime) becomes TSQL_DATETIME(x): SQLite's CAST has no date type."""
    while True:
        match = re.search(r'\bCAST\s*\(', sql, re.I)
        if not match:
            return sql
        depth, i = 1, match.end()
        while depth:
            depth += {'(': 1, ')': -1}.get(sql[i], 0)
            i += 1
        inner = re.match(r'(?is)(.*)\s+AS\s+DateTime\s*$', sql[match.end():i - 1])
        if not inner:
            raise ValueError('The stand-in casts only to DateTime.')
        sql = sql[:match.start()] + 'TSQL_DATETIME(' + inner.group(1) + ')' + sql[i:]


def translate(statement):
    parts = LITERAL.split(statement)
    top = None
    for i in range(0, len(parts), 2):
        code = parts[i]
        found = re.search(r'\bSELECT\s+TOP\s+(\d+)\b', code, re.I)
        if found and top is None:
            top = found.group(1)
            code = code[:found.start()] + 'SELECT' + code[found.end():]
        # In the site's T-SQL '+' only joins strings.
        parts[i] = code.replace('+', '||')
    sql = replace_cast_datetime(''.join(parts))
    return sql + (' LIMIT ' + top if top else '')


def open_database(path, schema):
    db = sqlite3.connect(path, detect_types=sqlite3.PARSE_DECLTYPES, isolation_level=None,
                         timeout=30, check_same_thread=False)
    db.create_function('REVERSE', 1, t_reverse)
    db.create_function('CHARINDEX', 2, t_charindex)
    db.create_function('CHARINDEX', 3, t_charindex)
    db.create_function('SUBSTRING', 3, t_substring)
    db.create_function('STR', 1, t_str)
    db.create_function('STR', 2, t_str)
    db.create_function('YEAR', 1, t_datepart(0))
    db.create_function('MONTH', 1, t_datepart(1))
    db.create_function('DAY', 1, t_datepart(2))
    db.create_function('TSQL_DATETIME', 1, t_datetime)
    if schema and not db.execute("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table'").fetchone()[0]:
        with open(schema, encoding='utf-8-sig') as f:
            for statement in split_statements(f.read()):
                db.execute(translate(statement))
    return db


# ---- TDS encoding ----

def b_varchar(text):
    data = text.encode('utf-16-le')
    return bytes([len(text)]) + data


def us_varchar(text):
    return struct.pack('<H', len(text)) + text.encode('utf-16-le')


def column_type(values):
    value = next((v for v in values if v is not None), None)
    if isinstance(value, TinyInt):
        return 'tinyint'
    if isinstance(value, int):
        return 'int' if -2 ** 31 <= value < 2 ** 31 else 'bigint'
    if isinstance(value, float):
        return 'float'
    if isinstance(value, datetime.datetime) or (type(value) is str and TIME_PATTERN.match(value)):
        return 'datetime'
    if isinstance(value, bytes):
        return 'varbinary'
    return 'nvarchar'


TYPE_INFO = {
    'tinyint': b'\x26\x01', 'int': b'\x26\x04', 'bigint': b'\x26\x08', 'float': b'\x6d\x08',
    'datetime': b'\x6f\x08', 'varbinary': b'\xa5\x40\x1f', 'nvarchar': b'\xe7\x40\x1f' + COLLATION,
}


def encode_value(kind, value):
    if value is None:
        return b'\xff\xff' if kind in ('nvarchar', 'varbinary') else b'\x00'
    if kind == 'tinyint':
        return b'\x01' + struct.pack('<B', value)
    if kind == 'int':
        return b'\x04' + struct.pack('<i', value)
    if kind == 'bigint':
        return b'\x08' + struct.pack('<q', value)
    if kind == 'float':
        return b'\x08' + struct.pack('<d', value)
    if kind == 'datetime':
        if not isinstance(value, datetime.datetime):
            value = parse_time(value)
        delta = value - EPOCH
        ticks = round((delta.seconds * 1000 + delta.microseconds / 1000) * 0.3)
        return b'\x08' + struct.pack('<iI', delta.days, ticks)
    data = value if kind == 'varbinary' else str(value).encode('utf-16-le')
    return struct.pack('<H', len(data)) + data


def result_set(names, rows):
    kinds = [column_type([row[i] for row in rows]) for i in range(len(names))]
    out = bytearray(b'\x81' + struct.pack('<H', len(names)))
    for name, kind in zip(names, kinds):
        out += struct.pack('<IH', 0, 0x0001) + TYPE_INFO[kind] + b_varchar(name)
    for row in rows:
        out += b'\xd1' + b''.join(encode_value(k, v) for k, v in zip(kinds, row))
    return bytes(out)


# DONE's CurCmd: SqlClient takes the count of a DONE for rows affected unless it is a SELECT's.
COMMANDS = {'INSERT': 0xc3, 'DELETE': 0xc4, 'UPDATE': 0xc5}


def done(token, status, count=0, command=0xc1):
    return struct.pack('<BHHQ', token, status, command, count)


def error(number, message):
    body = struct.pack('<iBB', number, 1, 16) + us_varchar(message) + b_varchar('AEStandIn') + b_varchar('') + struct.pack('<i', 1)
    return b'\xaa' + struct.pack('<H', len(body)) + body


# ---- TDS decoding of RPC parameters ----

class Reader:
    def __init__(self, data):
        self.data, self.pos = data, 0

    def take(self, n):
        chunk = self.data[self.pos:self.pos + n]
        self.pos += n
        return chunk

    def unpack(self, form):
        return struct.unpack(form, self.take(struct.calcsize(form)))[0]

    def plp(self):
        if self.unpack('<Q') == 0xffffffffffffffff:
            return None
        data = b''
        while True:
            size = self.unpack('<I')
            if not size:
                return data
            data += self.take(size)

    def value(self):
        kind = self.unpack('<B')
        if kind in (0x26, 0x68, 0x6d, 0x6f):  # INTN, BITN, FLTN, DATETIMN
            self.take(1)
            size = self.unpack('<B')
            data = self.take(size)
            if not size:
                return None
            if kind == 0x6d:
                return struct.unpack('<d' if size == 8 else '<f', data)[0]
            if kind == 0x6f:
                days, ticks = struct.unpack('<iI', data) if size == 8 else struct.unpack('<HH', data)
                ticks = ticks * 10 / 3 if size == 8 else ticks * 60000
                return store_time(EPOCH + datetime.timedelta(days=days, milliseconds=round(ticks)))
            return int.from_bytes(data, 'little', signed=size > 1)
        if kind in (0xe7, 0xef, 0xa7, 0xaf, 0xa5, 0xad):  # N/VARCHAR, N/CHAR, VAR/BINARY
            maximum = self.unpack('<H')
            if kind not in (0xa5, 0xad):
                self.take(5)
            if maximum == 0xffff:
                data = self.plp()
            else:
                size = self.unpack('<H')
                data = None if size == 0xffff else self.take(size)
            if data is None or kind in (0xa5, 0xad):
                return data
            return data.decode('utf-16-le' if kind in (0xe7, 0xef) else 'latin-1')
        raise ValueError('The stand-in takes no parameter of TDS type 0x%02x.' % kind)


def skip_all_headers(data):
    return data[struct.unpack('<I', data[:4])[0]:]


def parse_rpc(data):
    r = Reader(skip_all_headers(data))
    size = r.unpack('<H')
    if size != 0xffff:
        name = r.take(size * 2).decode('utf-16-le')
        if name.lower().split('.')[-1] != 'sp_executesql':
            raise ValueError('The stand-in runs only sp_executesql.')
    elif r.unpack('<H') != 10:
        raise ValueError('The stand-in runs only sp_executesql.')
    r.take(2)
    values = []
    while r.pos < len(r.data):
        name = r.take(r.unpack('<B') * 2).decode('utf-16-le')
        r.take(1)
        values.append((name, r.value()))
    parameters = {name.lstrip('@'): value for name, value in values[2:]}
    return values[0][1], parameters


# ---- the server ----

class Session(socketserver.BaseRequestHandler):
    def read_message(self):
        kind, data = None, b''
        while True:
            header = self.read_exactly(8)
            if header is None:
                return None, None
            kind, status, length = struct.unpack('>BBH', header[:4])
            data += self.read_exactly(length - 8)
            if status & 0x01:
                return kind, data

    def read_exactly(self, n):
        data = b''
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def send(self, kind, payload):
        chunks = [payload[i:i + PACKET_SIZE - 8] for i in range(0, len(payload), PACKET_SIZE - 8)] or [b'']
        for number, chunk in enumerate(chunks, 1):
            last = number == len(chunks)
            self.request.sendall(struct.pack('>BBHHBB', kind, 1 if last else 0, len(chunk) + 8, 0, number % 256, 0) + chunk)

    def handle(self):
        db = open_database(self.server.db_path, None)
        try:
            while True:
                kind, data = self.read_message()
                if kind is None:
                    return
                if kind == 0x12:
                    self.send(0x04, self.prelogin())
                elif kind == 0x10:
                    self.send(0x04, self.login())
                elif kind == 0x01:
                    self.send(0x04, self.run(db, skip_all_headers(data).decode('utf-16-le'), {}, False))
                elif kind == 0x03:
                    try:
                        sql, parameters = parse_rpc(data)
                    except (ValueError, struct.error) as e:
                        self.send(0x04, error(50000, str(e)) + done(0xfd, 0x02))
                        continue
                    self.send(0x04, self.run(db, sql, parameters, True))
                elif kind == 0x06:
                    self.send(0x04, done(0xfd, 0x20))
        finally:
            db.close()

    def prelogin(self):
        options = [(0, b'\x0c\x00\x07\xd0\x00\x00'), (1, b'\x02'), (2, b'\x00'), (3, b'\x00\x00\x00\x00'), (4, b'\x00')]
        offset = len(options) * 5 + 1
        head, body = b'', b''
        for token, value in options:
            head += struct.pack('>BHH', token, offset + len(body), len(value))
            body += value
        return head + b'\xff' + body

    def login(self):
        database = b'\x01' + b_varchar('AEReporting') + b_varchar('master')
        collation = b'\x07' + bytes([len(COLLATION)]) + COLLATION + b'\x00'
        ack = b'\x01' + bytes([0x74, 0, 0, 4]) + b_varchar('AEStandIn') + bytes([12, 0, 0, 1])
        return (b'\xe3' + struct.pack('<H', len(database)) + database +
                b'\xe3' + struct.pack('<H', len(collation)) + collation +
                b'\xad' + struct.pack('<H', len(ack)) + ack + done(0xfd, 0))

    def run(self, db, sql, parameters, rpc):
        out = b''
        step = 0xff if rpc else 0xfd
        try:
            for statement in split_statements(sql):
                cursor = db.execute(translate(statement), parameters)
                if cursor.description is not None:
                    rows = cursor.fetchall()
                    out += result_set([d[0] for d in cursor.description], rows)
                    out += done(step, 0x11, len(rows))
                else:
                    command = COMMANDS.get(statement.split(None, 1)[0].upper(), 0)
                    out += done(step, 0x11, max(cursor.rowcount, 0), command)
        except (sqlite3.Error, ValueError, IndexError) as e:
            out += error(50000, str(e)) + done(step, 0x03)
        if rpc:
            return out + b'\x79' + struct.pack('<i', 0) + done(0xfe, 0)
        return out + done(0xfd, 0)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument('--port', type=int, required=True)
    parser.add_argument('--db', required=True, help='SQLite file that holds the rows')
    parser.add_argument('--schema', required=True, help='T-SQL schema, loaded into a new database')
    args = parser.parse_args()
    open_database(args.db, args.schema).close()
    server = Server(('127.0.0.1', args.port), Session)
    server.db_path = args.db
    server.serve_forever()


if __name__ == '__main__':
    main()
