# Stands in for the Capelec CAP 9500 decelerometer (its wired or Bluetooth serial link) with two stored brake measures.
"""Usage: python3 cap9500.py PORT   (PORT e.g. COM4: links ./COM4 to a pseudo-terminal)

Frames STX letter nn data cc ETX: nn = number of hex data chars (2 hex digits), cc = two's
complement of the byte sum of STX..data, as 2 hex digits. G00 -> G02 + number of stored measures;
W04 + (measure, block 1..5) -> W14 + 10 bytes of the measure record; J04 + (measure + 1, block 1..9)
-> J14 + 10 bytes of its curve (45 big-endian int16, hundredths of m/s2)."""
import struct, sys
sys.dont_write_bytecode = True  # keeps __pycache__ out of the checkout
from simport import SimPort, log, stx_etx

STX, ETX = '\x02', '\x03'
measures = [  # date (yy, mm, dd, hh, mi, ss), average and maximum deceleration m/s2, plate, speed km/h, distance m, curve
    dict(date=(24, 5, 6, 10, 11, 12), avg=5.8, max=6.9, label='ABC-123', speed=48, distance=15,
         curve=[min(i * 0.25, 6.9) for i in range(45)]),
    dict(date=(24, 5, 6, 10, 20, 5), avg=6.1, max=7.2, label='XYZ-987', speed=52, distance=17, curve=None),
]


def record(n):
    m = measures[n - 1]
    r = bytearray(50)
    r[0] = n
    r[1:7] = bytes(m['date'])
    r[8:12] = struct.pack('>f', m['avg'])
    r[14:24] = m['label'].encode('latin-1')[:10].ljust(10, b'\0')
    r[26:28] = struct.pack('>h', m['speed'])
    r[30:32] = struct.pack('>h', m['distance'])
    r[38:40] = struct.pack('>h', round(m['max'] * 100))
    r[42] = 1 if m['curve'] else 0
    return bytes(r)


def curve(n):
    return b''.join(struct.pack('>h', round(v * 100)) for v in measures[n - 1]['curve'] or [])


def send(letter, data=b''):
    body = STX + letter + '%02X' % (len(data) * 2) + data.hex().upper()
    port.write(body + '%02X' % (-sum(body.encode('latin-1')) & 0xFF) + ETX)


def frame(f):
    log('RX', f[1:-3])
    if (sum(f[:-3].encode('latin-1')) + int(f[-3:-1], 16)) & 0xFF:
        return                                            # bad checksum: no answer
    letter, data = f[1], bytes.fromhex(f[4:-3])
    if letter == 'G':
        send('G', bytes([len(measures)]))
    elif letter == 'W' and 1 <= data[0] <= len(measures):
        send('W', record(data[0])[(data[1] - 1) * 10:data[1] * 10])
    elif letter == 'J' and 2 <= data[0] <= len(measures) + 1:
        send('J', curve(data[0] - 1)[(data[1] - 1) * 10:data[1] * 10].ljust(10, b'\0'))


if __name__ == '__main__':
    port = SimPort(sys.argv[1])
    port.run(stx_etx(frame))
