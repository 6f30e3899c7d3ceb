# Stands in for an ELM327 OBD-II adapter plugged into a car that speaks SAE J1850 PWM (protocol 1).
"""Usage: python3 elm327.py PORT   (PORT e.g. COM7: links ./COM7 to a pseudo-terminal)

Commands end in CR; each answer is the echo (unless ATE0), the reply lines and the '>' prompt.
AT Z / I / E0 / E1 / TPx / SPx, mode 01 PIDs 00, 01 (MIL, readiness), 05 (coolant), 0C (rpm),
mode 03 (stored codes) and 04 (erase). The car answers only on its own protocol (or 0, automatic).
On stdin: "set rpm=850 coolant=90"."""
import sys
sys.dont_write_bytecode = True  # keeps __pycache__ out of the checkout
from simport import SimPort, log, settings

state = dict(rpm=1726, coolant=83, protocol='1')
codes = ['0133', '0244']     # stored trouble codes: P0133, P0244
echo, protocol, rx = True, '0', ''


def reply(line):
    global echo, protocol
    c = line.replace(' ', '').upper()
    if c.startswith('AT'):
        c = c[2:]
        if c == 'Z':
            echo, protocol = True, '0'
            return ['', 'ELM327 v1.5']
        if c == 'I':
            return ['ELM327 v1.5']
        if c in ('E0', 'E1'):
            echo = c == 'E1'
        elif c[:2] in ('TP', 'SP'):
            p = c[2:]
            protocol = p[1:] if len(p) == 2 and p[0] == 'A' else p   # "A6": automatic, trying 6 first
        return ['OK']
    if protocol not in ('0', state['protocol']):
        return ['NO DATA']
    if c == '0100':
        return ['41 00 BE 1F A8 13']
    if c == '0101':
        return ['41 01 %02X 07 65 00' % ((0x80 if codes else 0) | len(codes))]
    if c == '0105':
        return ['41 05 %02X' % (state['coolant'] + 40)]
    if c == '010C':
        return ['41 0C %02X %02X' % divmod(state['rpm'] * 4, 256)]
    if c == '03':
        padded = codes + ['0000'] * (-len(codes) % 3) or ['0000'] * 3   # three codes a line
        return ['43 ' + ' '.join(x[:2] + ' ' + x[2:] for x in padded[i:i + 3]) for i in range(0, len(padded), 3)]
    if c == '04':
        codes.clear()
        return ['44']
    return ['?']


def received(b):
    global rx
    rx += b.decode('latin-1')
    while '\r' in rx:
        line, rx = rx.split('\r', 1)
        if line.strip():
            log('RX', line.strip())
            out = ([line] if echo else []) + reply(line)
            port.write('\r'.join(out) + '\r\r>')


if __name__ == '__main__':
    port = SimPort(sys.argv[1])
    port.run(received, lambda w: settings(w, state))
