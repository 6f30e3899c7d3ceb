# Stands in for the PEV measuring electronics / EldaTo controller panel of the brake, suspension, weight and side-slip benches.
"""Usage: python3 pev.py PORT   (PORT e.g. COM3: links ./COM3 to a pseudo-terminal)

ASCII packets <...>. Answers VER, STO (echo), DIN(), MOD(...); after MEA / MEB / MEC it streams
brake / weight / side-slip packets at about 100 Hz, each ending in 3 hex digits of its byte sum.
The readings can be changed on stdin, e.g. "set brake_l=0x300 weight_r=1500 din=0x3F"."""
import re, sys
sys.dont_write_bytecode = True  # keeps __pycache__ out of the checkout
from simport import SimPort, log, settings

state = dict(version='3.1', serial='PEV000123',
             brake_l=600, brake_r=700, op=300,     # MEA: brake forces and pedal/air channel (raw 0..4095)
             weight_l=1200, weight_r=1300,         # MEB: load cells
             shift=300,                            # MEC: side-slip plate
             din=0xFF,                             # digital inputs, active low
             period=500)                           # slip-sensor period while a roller motor runs
mode = None        # streamed packet: 'MEA', 'MEB', 'MEC' or None
relays = [0, 0]    # DOU masks
registers = {}     # inverter id -> {register: value}; ramp times 3.0 s / 0.5 s in tenths
rx = b''


def packet(body):
    port.write('<%s%03X>' % (body, sum(body.encode('latin-1')) % 256))


def stream():
    s = state
    if mode == 'MEA':
        # Turn signals: the slip-sensor period, 0xFFF (standing) unless a roller relay is on.
        period = s['period'] if relays != [0, 0] else 0xFFF
        packet('MEA%03X%03X%03X%03X%03X' % (s['brake_l'], s['brake_r'], s['op'], period, period))
    elif mode == 'MEB':
        packet('MEB%03X%03X' % (s['weight_l'], s['weight_r']))
    elif mode == 'MEC':
        packet('MEC%03X' % s['shift'])


def command(c):
    global mode
    log('RX', c)
    if c == 'VER':
        port.write('<VER %s SN:%s>' % (state['version'], state['serial']))
    elif c == 'STO':
        mode = None
        port.write('<STO>')
    elif c in ('MEA', 'MEB', 'MEC'):
        mode = c
    elif c.startswith('DIN'):
        packet('DIN%03X' % state['din'])
    elif c.startswith('DOU('):
        relays[:] = [int(x, 16) for x in c[4:-1].split(',')]
    elif c.startswith('MOD('):
        ident, fn, data = c[4:-1].split(',')
        regs = registers.setdefault(ident, {0x000B: 30, 0x000C: 5})
        if fn == '06':
            regs[int(data[:4], 16)] = int(data[4:], 16)
            packet('MOD%s06%s' % (ident, data))
        elif fn == '03':
            packet('MOD%s0302%04X' % (ident, regs.get(int(data[:4], 16), 0)))
    # BAU(...), MES(...), OE, OE(): taken without answer


def received(b):
    global rx
    rx += b
    for c in re.findall(rb'<([^<>]*)>', rx):
        command(c.decode('latin-1'))
    rx = rx[rx.rfind(b'>') + 1:] if b'>' in rx else rx


if __name__ == '__main__':
    port = SimPort(sys.argv[1])
    port.run(received, lambda w: settings(w, state), stream, 0.01)
