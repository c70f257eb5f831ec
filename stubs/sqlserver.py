# Stand-in for SQL Server, not the real engine: a small TDS server on 127.0.0.1 that lets the real SqlClient
# log in (it checks no login) and answers every SQL batch with the product version given on its command line.
# Start: python3 stubs/sqlserver.py <port> <version>
import socket, struct, sys

port, version = int(sys.argv[1]), sys.argv[2]

def text(value):
    return bytes([len(value)]) + value.encode('utf-16-le')

def done(status, rows):
    return struct.pack('<BHHQ', 0xFD, status, 0, rows)

loginack = b'\x01\x74\x00\x00\x04' + text('SQL Server') + bytes(4)
column = struct.pack('<BHIHBH', 0x81, 1, 0, 0, 0xE7, 8000) + b'\x09\x04\xd0\x00\x34' + text('')
value = version.encode('utf-16-le')
answers = {
    0x12: b'\x00\x00\x0b\x00\x06\x01\x00\x11\x00\x01\xff' + bytes(6) + b'\x02',
    0x10: struct.pack('<BH', 0xAD, len(loginack)) + loginack + done(0, 0),
    0x01: column + struct.pack('<BH', 0xD1, len(value)) + value + done(0x10, 1),
}

server = socket.create_server(('127.0.0.1', port))
print('SQL Server stand-in listening on 127.0.0.1,%d' % port, flush=True)
while True:
    conn, _ = server.accept()
    try:
        with conn, conn.makefile('rb') as stream:
            while len(head := stream.read(8)) == 8:
                kind, status, length = struct.unpack('>BBH', head[:4])
                stream.read(length - 8)
                if status & 1 and kind in answers:
                    conn.sendall(struct.pack('>BBHHBB', 4, 1, 8 + len(answers[kind]), 0, 1, 0) + answers[kind])
    except OSError:
        pass
