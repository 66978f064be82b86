# A plain stand-in for SQL Server, not a rebuild: it speaks just enough TDS (SQL Server's wire protocol) for
# System.Data.SqlClient and runs the SQL it gets, statement by statement, on a SQLite file.
# Start: python3 stubs/tds_server.py PORT DBFILE   (on 127.0.0.1:PORT; credentials ignored)
import itertools, socketserver, sqlite3, sys
from struct import pack, unpack, unpack_from

# PRELOGIN reply: VERSION 16.0, ENCRYPTION 2 (not supported: no TLS), INSTOPT, THREADID, MARS 0
PRELOGIN = bytes.fromhex('00001a00060100200001020021000103002200040400260001ff10000000000002000000000000')
NVARCHAR = bytes.fromhex('e7401f0904d00034')  # type, max length 8000, collation
DONE_MORE, DONE_ERROR, DONE_COUNT = 0x01, 0x02, 0x10
transaction_ids = itertools.count(1)


def varchar(text, length='B'):
    data = text.encode('utf-16-le')
    return pack('<' + length, len(data) // 2) + data


def token(kind, body):
    return bytes([kind]) + pack('<H', len(body)) + body


def done(status, count=0):
    return pack('<BHHQ', 0xFD, status, 0, count)


def column_type(values):
    types = {type(v) for v in values if v is not None}
    return int if types == {int} else float if types and types <= {int, float} else str


def value(kind, v):
    if v is None:
        return b'\xff\xff' if kind is str else b'\x00'
    if kind is str:
        data = str(v).encode('utf-16-le')
        return pack('<H', len(data)) + data
    return b'\x08' + pack('<q' if kind is int else '<d', v)


def statements(sql):
    buffer = ''
    for piece in sql.split(';'):
        buffer += piece + ';'
        if sqlite3.complete_statement(buffer):
            if buffer.strip(' \t\r\n;'):
                yield buffer
            buffer = ''


class Handler(socketserver.StreamRequestHandler):
    def handle(self):
        self.db = sqlite3.connect(sys.argv[2], isolation_level=None)
        try:
            while message := self.receive():
                data = self.answer(*message)
                for i in range(0, len(data), 4088):  # packets of at most 4096 bytes; status 1 ends the message
                    chunk = data[i:i + 4088]
                    self.wfile.write(pack('>BBHHBB', 4, i + 4088 >= len(data), len(chunk) + 8, 0, i // 4088 + 1 & 255, 0) + chunk)
        finally:
            self.db.close()

    def receive(self):
        data = b''
        while len(header := self.rfile.read(8)) == 8:
            kind, status, length = unpack('>BBH', header[:4])
            data += self.rfile.read(length - 8)
            if status & 1:
                return kind, data

    def answer(self, kind, data):
        if kind == 0x12:
            return PRELOGIN
        if kind == 0x10:
            return token(0xAD, b'\x01\x74\x00\x00\x04' + varchar('tds_server') + b'\x10\x00\x00\x00') + done(0)
        headers, out = unpack_from('<I', data)[0], b''
        try:
            if kind == 0x0E:
                return self.transaction(unpack_from('<H', data, headers)[0])
            for statement in statements(data[headers:].decode('utf-16-le')):
                out += self.execute(statement)
            return out + done(0)
        except sqlite3.Error as error:
            body = pack('<iBB', 50000, 1, 16) + varchar(str(error), 'H') + varchar('tds_server') + varchar('')
            return out + token(0xAA, body + pack('<i', 1)) + done(DONE_ERROR)

    def execute(self, statement):
        cursor = self.db.execute(statement)
        if cursor.description is None:
            return done(DONE_MORE | DONE_COUNT, cursor.rowcount) if cursor.rowcount >= 0 else done(DONE_MORE)
        rows = cursor.fetchall()
        kinds = [column_type(column) for column in zip(*rows)] or [str] * len(cursor.description)
        out = b'\x81' + pack('<H', len(kinds))
        for kind, column in zip(kinds, cursor.description):
            info = {int: b'\x26\x08', float: b'\x6d\x08', str: NVARCHAR}[kind]
            out += pack('<IH', 0, 1) + info + varchar(column[0])  # user type, flags: nullable
        for row in rows:
            out += b'\xd1' + b''.join(value(kind, v) for kind, v in zip(kinds, row))
        return out + done(DONE_MORE | DONE_COUNT, len(rows))

    def transaction(self, request):
        sql, change = {5: ('BEGIN', 8), 7: ('COMMIT', 9), 8: ('ROLLBACK', 10)}[request]
        self.db.execute(sql)
        if change == 8:
            self.descriptor = pack('<Q', next(transaction_ids))
        values = [b'\x08' + self.descriptor, b'\x00']  # new value, old value
        return token(0xE3, bytes([change]) + b''.join(values if change == 8 else values[::-1])) + done(0)


if __name__ == '__main__':
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    with socketserver.ThreadingTCPServer(('127.0.0.1', int(sys.argv[1])), Handler) as server:
        server.serve_forever()
