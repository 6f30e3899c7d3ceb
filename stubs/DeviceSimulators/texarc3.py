# Stands in for a Texa RC3 OBD reader (its serial link) plugged into a vehicle that answers the OBFCM info types of mode 09.
"""Usage: python3 texarc3.py PORT   (PORT e.g. COM5: links ./COM5 to a pseudo-terminal)

Frames STX payload cc ETX, fields of the payload split by ETB, cc = byte sum of the payload as 2
hex digits. The reader runs the STL application: "STL 0 ID" -> TEXA identification, "STL 0 RP" ->
protocol digit (5 = ISO 15765 CAN), "STL 0 SP 09xx" -> echo, 49, then the vehicle's bytes in hex.
Anything else (also "RPM ...") is refused with a "-" field. Numbers are big-endian u32 scaled as
SAE J1979 gives them (0.1 km, 0.01 l, 0.1 kWh); "set km=... vin=..." changes them."""
import struct, sys
sys.dont_write_bytecode = True  # keeps __pycache__ out of the checkout
from simport import SimPort, log, settings, stx_etx

STX, ETX, ETB = '\x02', '\x03', '\x17'
car = dict(vin='WVWZZZ1KZ8W123456', km=123456.7, litre=9876.54, km_cd_off=1500.2, km_cd_on=2300.4,
           km_ci=4100.8, litre_cd=85.25, litre_ci=310.75, kwh=812.3)


def u32(value, scale):
    return struct.pack('>I', round(value * scale))


def info(pid):
    c = car
    if pid == '02':
        return c['vin'].encode('latin-1')
    if pid == '17':
        return bytes(4) + u32(c['km'], 10) + bytes(4) + u32(c['litre'], 100)
    if pid == '1A':
        return bytes(4) + u32(c['km_cd_off'], 10) + bytes(4) + u32(c['km_cd_on'], 10) + bytes(4) + u32(c['km_ci'], 10)
    if pid == '1B':
        return bytes(4) + u32(c['litre_cd'], 100) + bytes(4) + u32(c['litre_ci'], 100)
    if pid == '1C':
        return bytes(20) + u32(c['kwh'], 10)
    return None


def send(payload):
    port.write(STX + payload + '%02X' % (sum(payload.encode('latin-1')) & 0xFF) + ETX)


def frame(f):
    payload = f[1:-3]
    log('RX', payload.replace(ETB, ' '))
    if sum(payload.encode('latin-1')) & 0xFF != int(f[-3:-1], 16):
        return                                            # bad checksum: no answer
    fields = payload.split(ETB)
    if fields[0] != 'STL':
        send(payload + ETB + '-')
    elif fields[2:] == ['ID']:
        send(payload + ETB + 'TEXA RC3')
    elif fields[2:] == ['RP']:
        send(payload + ETB + '5')
    elif fields[2] == 'SP' and fields[3].startswith('09') and info(fields[3][2:]) is not None:
        send(payload + ETB + '49' + ETB + info(fields[3][2:]).hex().upper())
    else:
        send(payload + ETB + '-')


if __name__ == '__main__':
    port = SimPort(sys.argv[1])
    port.run(stx_etx(frame), lambda words: settings(words, car))
