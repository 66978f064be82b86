# A plain stand-in for SQL Server, not a rebuild of it: it speaks just enough TDS for System.Data.SqlClient
# and runs the SQL it gets, statement by statement, on a SQLite database file. Credentials are ignored.
# Start: python3 stubs/tds_server.py PORT DBFILE   (listens on 127.0.0.1:PORT)
import itertools, socketserver, sqlite3, struct, sys

DONE_MORE, DONE_ERROR, DONE_COUNT = 0x01, 0x02, 0x10
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
transaction_ids = itertools.count(1)


def b_varchar(text):
    data = text.encode('utf-16-le')
    return bytes([len(data) // 2]) + data


def us_varchar(text):
    data = text.encode('utf-16-le')
    return struct.pack('<H', len(data) // 2) + data


def b_varbyte(data):
    return bytes([len(data)]) + data


def token(kind, body):
    return bytes([kind]) + struct.pack('<H', len(body)) + body


def done(status, count=0):
    return struct.pack('<BHHQ', 0xFD, status, 0, count)


def prelogin():
    options = [(0, bytes([16, 0, 0, 0, 0, 0])), (1, b'\x02'), (2, b'\x00'), (3, bytes(4)), (4, b'\x00')]
    head, body = b'', b''
    for option, value in options:
        head += struct.pack('>BHH', option, 5 * len(options) + 1 + len(body), len(value))
        body += value
    return head + b'\xff' + body


def column_type(values):
    types = {type(v) for v in values if v is not None}
    return int if types == {int} else float if types and types <= {int, float} else str


def type_info(kind):
    if kind is int:
        return b'\x26\x08'
    if kind is float:
        return b'\x6d\x08'
    return b'\xe7' + struct.pack('<H', 8000) + COLLATION


def value(kind, v):
    if kind is str:
        if v is None:
            return b'\xff\xff'
        data = str(v).encode('utf-16-le')
        return struct.pack('<H', len(data)) + data
    if v is None:
        return b'\x00'
    return b'\x08' + struct.pack('<q' if kind is int else '<d', v)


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
            while True:
                message = self.receive()
                if message is None:
                    return
                self.reply(self.answer(*message))
        finally:
            self.db.close()

    def receive(self):
        data = b''
        while True:
            header = self.rfile.read(8)
            if len(header) < 8:
                return None
            kind, status, length = struct.unpack('>BBH', header[:4])
            data += self.rfile.read(length - 8)
            if status & 1:
                return kind, data

    def reply(self, data):
        chunks = [data[i:i + 4088] for i in range(0, len(data), 4088)]
        for number, chunk in enumerate(chunks, 1):
            last = 1 if number == len(chunks) else 0
            self.wfile.write(struct.pack('>BBHHBB', 4, last, len(chunk) + 8, 0, number % 256, 0) + chunk)

    def answer(self, kind, data):
        if kind == 0x12:
            return prelogin()
        if kind == 0x10:
            return token(0xAD, b'\x01' + bytes([0x74, 0, 0, 4]) + b_varchar('tds_server') + bytes([16, 0, 0, 0])) + done(0)
        headers = struct.unpack_from('<I', data)[0]
        out = b''
        try:
            if kind == 0x0E:
                return self.transaction(struct.unpack_from('<H', data, headers)[0])
            for statement in statements(data[headers:].decode('utf-16-le')):
                out += self.execute(statement)
            return out + done(0)
        except sqlite3.Error as error:
            body = struct.pack('<iBB', 50000, 1, 16) + us_varchar(str(error)) + b_varchar('tds_server') + b_varchar('')
            return out + token(0xAA, body + struct.pack('<i', 1)) + done(DONE_ERROR)

    def execute(self, statement):
        cursor = self.db.execute(statement)
        if cursor.description is None:
            return done(DONE_MORE | DONE_COUNT, cursor.rowcount) if cursor.rowcount >= 0 else done(DONE_MORE)
        rows = cursor.fetchall()
        kinds = [column_type(column) for column in zip(*rows)] or [str] * len(cursor.description)
        out = b'\x81' + struct.pack('<H', len(kinds))
        for kind, column in zip(kinds, cursor.description):
            out += struct.pack('<IH', 0, 1) + type_info(kind) + b_varchar(column[0])
        for row in rows:
            out += b'\xd1' + b''.join(value(kind, v) for kind, v in zip(kinds, row))
        return out + done(DONE_MORE | DONE_COUNT, len(rows))

    def transaction(self, request):
        sql, change = {5: ('BEGIN', 8), 7: ('COMMIT', 9), 8: ('ROLLBACK', 10)}[request]
        self.db.execute(sql)
        if change == 8:
            self.descriptor = struct.pack('<Q', next(transaction_ids))
            values = b_varbyte(self.descriptor) + b_varbyte(b'')
        else:
            values = b_varbyte(b'') + b_varbyte(self.descriptor)
        return token(0xE3, bytes([change]) + values) + done(0)


if __name__ == '__main__':
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    with socketserver.ThreadingTCPServer(('127.0.0.1', int(sys.argv[1])), Handler) as server:
        server.serve_forever()
