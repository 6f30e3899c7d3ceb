# Stands in for the serial cable to a device: a pseudo-terminal whose slave side is linked to the port name a driver opens.
import atexit, fcntl, os, select, signal, sys, threading, time, tty


class SimPort:
    """Opens a pty, links `link` (e.g. COM3, or an absolute path) to its slave side and prints
    READY; commands typed on stdin ("set key=value ...") go to on_command; EOF on stdin ends it."""

    def __init__(self, link):
        self.master, self.slave = os.openpty()
        tty.setraw(self.slave)
        fcntl.fcntl(self.master, fcntl.F_SETFL, fcntl.fcntl(self.master, fcntl.F_GETFL) | os.O_NONBLOCK)
        self.link = os.path.abspath(link)
        if os.path.islink(self.link):
            os.unlink(self.link)
        os.symlink(os.ttyname(self.slave), self.link)
        atexit.register(self.close)
        signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
        self.lock = threading.Lock()

    def close(self):
        if os.path.islink(self.link) and os.readlink(self.link) == os.ttyname(self.slave):
            os.unlink(self.link)

    def read(self, timeout=0.05):
        """Bytes the driver wrote, or b'' after timeout seconds."""
        if select.select([self.master], [], [], timeout)[0]:
            try:
                return os.read(self.master, 4096)
            except (BlockingIOError, OSError):
                pass
        return b''

    def write(self, data):
        """Bytes to the driver; dropped while nobody reads them (a full buffer), as on a wire."""
        if isinstance(data, str):
            data = data.encode('latin-1')
        with self.lock:
            try:
                os.write(self.master, data)
            except (BlockingIOError, OSError):
                pass

    def run(self, on_bytes, on_command=None, on_tick=None, tick=None):
        """Serves until stdin closes: on_bytes(b) for received bytes, on_command(words) for stdin
        lines, on_tick() every `tick` seconds (streaming)."""
        log('READY', self.link, os.ttyname(self.slave))

        def stdin_reader():
            for line in sys.stdin:
                if on_command and line.split():
                    on_command(line.split())
            self.close()
            os._exit(0)

        threading.Thread(target=stdin_reader, daemon=True).start()
        if on_tick:
            def ticker():
                while True:
                    time.sleep(tick)
                    on_tick()
            threading.Thread(target=ticker, daemon=True).start()
        while True:
            b = self.read()
            if b:
                on_bytes(b)


def stx_etx(on_frame):
    """A byte handler that hands each STX ... ETX frame (both included) to on_frame."""
    rx = ''

    def received(b):
        nonlocal rx
        rx += b.decode('latin-1')
        while '\x02' in rx and '\x03' in rx[rx.find('\x02'):]:
            rx = rx[rx.find('\x02'):]
            on_frame(rx[:rx.find('\x03') + 1])
            rx = rx[rx.find('\x03') + 1:]
    return received


def log(*words):
    print(*words, flush=True)


def settings(words, into):
    """Applies "set key=value ..." to the dict `into`, keeping each value's type."""
    if words[0] != 'set':
        return
    for w in words[1:]:
        k, _, v = w.partition('=')
        if k in into:
            into[k] = int(v, 0) if isinstance(into[k], int) else type(into[k])(v)
