# Stands in for the EldaTo RF master base (USB radio) with its slaves: a remote controller (pedal-force meter) and an air-pressure meter.
"""Usage: python3 rfmaster.py PORT   (PORT e.g. COM5: links ./COM5 to a pseudo-terminal)

Binary packets { addr len pid cmd data... }: addr = type << 4 | id (master 0x00, remote controller
0x1n, remote with display 0x2n, air-pressure meter 0x3n), len = 1 + data length; each answer comes
from the addressed device and repeats the packet id. On stdin: "set button=8" presses a button of
the remote once (1 Power, 2 Left, 4 Down, 8 OK, 16 Enter, 32 Up, 64 Right, 128 Cancel);
"set pedal=350.5 air=812.0" changes the readings (the air meter counts in hundredths of a bar)."""
import struct, sys
sys.dont_write_bytecode = True  # keeps __pycache__ out of the checkout
from simport import SimPort, log, settings

state = dict(button=0, pedal=123.4, air=650.0, version=7)
slaves = [0x11, 0x31]                                    # installed: remote controller 1, air meter 1
devices = {0x00: {}, 0x11: {}, 0x31: {}}                 # address -> multiplier, offset, flash image
rx = b''


def crc(data):
    """The radio firmware's flash checksum, as the driver computes it (RFUtil.CalcCRC)."""
    t = 0
    for x in data:
        t ^= x
        t = ((t >> 8) | (t << 8)) & 0xFFFF
        t ^= ((t & 0xFF00) << 4) & 0xFFFF
        t ^= t >> 8 >> 4
        t ^= (t & 0xFF00) >> 5
    return t


def answer(addr, pid, cmd, data=b''):
    port.write(b'{' + bytes([addr, len(data) + 1, pid, cmd]) + bytes(data) + b'}')


def handle(addr, pid, cmd, data):
    global slaves
    log('RX', '%02X %02X %s' % (addr, cmd, data.hex()))
    dev = devices.get(addr)
    if dev is None:
        return                                           # nobody at that address: no answer
    value = state['pedal'] if addr >> 4 in (1, 2) else state['air']
    mult, offset = dev.get('mult', 1.0), dev.get('offset', 0)
    if cmd == 0x11:                                      # SysInfo: mode, software version, hardware
        answer(addr, pid, cmd, [0, state['version'], 1])
    elif cmd == 0x14 and addr == 0:                      # GetSlaves
        answer(addr, pid, cmd, (slaves + [0xFF] * 16)[:16])
    elif cmd == 0x15 and addr == 0:                      # SetSlaves
        slaves = [a for a in data if a != 0xFF]
        for a in slaves:
            devices.setdefault(a, {})
        answer(addr, pid, cmd)
    elif cmd == 0x10:                                    # SetAddress: the device answers from its new address
        devices[data[0]] = devices.pop(addr)
        answer(data[0], pid, cmd)
    elif cmd == 0x31:                                    # GetButton: a press is reported once
        answer(addr, pid, cmd, [state['button']])
        state['button'] = 0
    elif cmd == 0x51:                                    # GetValue
        answer(addr, pid, cmd, struct.pack('<f', value))
    elif cmd == 0x55:                                    # GetParams: raw, value, offset, multiplier
        raw = int(value / mult) + offset if mult else 0
        answer(addr, pid, cmd, b'\x00' + struct.pack('<IfIf', raw, value, offset, mult))
    elif cmd in (0x52, 0x53):                            # SetOffset / SetMultiplier (air meter: 0x01 first)
        f = data[1:] if len(data) == 5 else data
        dev['offset' if cmd == 0x52 else 'mult'] = struct.unpack('<I' if cmd == 0x52 else '<f', f)[0]
        answer(addr, pid, cmd)
    elif cmd == 0x16:                                    # Reset into normal (0) or programming (1) mode
        dev['flash'] = bytearray() if data[:1] == b'\x01' else dev.get('flash')
        answer(addr, pid, cmd, [1])
    elif cmd == 0x13:                                    # FlashWrite: page number, 32 bytes
        page = struct.unpack('<I', data[:4])[0]
        flash = dev.setdefault('flash', bytearray())
        flash[page * 32:page * 32 + 32] = data[4:36]
        answer(addr, pid, cmd, [1])
    elif cmd == 0x17:                                    # FlashCrc: image size, checksum
        size, check = struct.unpack('<IH', data[:6])
        answer(addr, pid, cmd, [1 if crc(bytes(dev.get('flash', b''))[:size]) == check else 0])
    else:                                                # LCD drawing, beep, channel: acknowledged
        answer(addr, pid, cmd)


def received(b):
    global rx
    rx += b
    while True:
        start = rx.find(b'{')
        if start < 0 or len(rx) < start + 5:
            break
        rx = rx[start:]
        end = rx[2] + 4
        if len(rx) < end + 1:
            break
        if rx[end:end + 1] == b'}':
            handle(rx[1], rx[3], rx[4], rx[5:end])
            rx = rx[end + 1:]
        else:
            rx = rx[1:]


if __name__ == '__main__':
    port = SimPort(sys.argv[1])
    port.run(received, lambda w: settings(w, state))
