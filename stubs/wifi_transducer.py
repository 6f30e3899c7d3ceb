#!/usr/bin/env python3
# Stand-in for the EldaTo WiFi pressure transducers that eldatowifi.exe (008) listens to on UDP port 55055.
"""Each simulated transducer has its own loopback address (127.0.0.2, .3, ...), port 55055, as each real
device has its own IP. It sends {"ID":..,"Counter":n,"PRES":ad,"BAT":volts} to the PC every 2 s (idle),
5 times a second after {"CMD":"cmd_MEASURE"}, again every 2 s after cmd_IDLE, and nothing after cmd_OFF.

    python3 wifi_transducer.py --ids WP01,WP02 [--pc 127.0.0.1] [--ad 100] [--bat 3.9]

The IDs go into driver.eldatowifi.ini ([PressureMeter1] Identifier=WP01) or are dragged from the
visible-devices list. Run eldatowifi.exe under the hu-HU culture: it reads "123.4" with Replace('.', ',')."""
import argparse, json, select, socket, time

PORT = 55055
PERIOD = {"idle": 2.0, "measure": 0.2}


def main():
    ap = argparse.ArgumentParser(description=__doc__, formatter_class=argparse.RawDescriptionHelpFormatter)
    ap.add_argument("--ids", default="WP01", help="comma-separated transducer IDs")
    ap.add_argument("--pc", default="127.0.0.1", help="address of the PC running eldatowifi.exe")
    ap.add_argument("--first", default="127.0.0.2", help="address of the first transducer (next ones count up)")
    ap.add_argument("--ad", type=float, default=100.0, help="pressure AD value sent in PRES")
    ap.add_argument("--bat", type=float, default=3.9, help="battery voltage sent in BAT")
    a = ap.parse_args()

    base = a.first.rsplit(".", 1)
    devices = []
    for n, ident in enumerate(i.strip() for i in a.ids.split(",") if i.strip()):
        s = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
        s.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
        s.bind((base[0] + "." + str(int(base[1]) + n), PORT))
        devices.append({"id": ident, "sock": s, "mode": "idle", "counter": 0, "next": 0.0})
        print(ident, "on", s.getsockname()[0], flush=True)

    while True:
        now = time.monotonic()
        for d in devices:
            if d["mode"] != "off" and now >= d["next"]:
                d["counter"] += 1
                packet = '{"ID":"%s","Counter":%d,"PRES":%.1f,"BAT":%.2f}' % (d["id"], d["counter"], a.ad, a.bat)
                d["sock"].sendto(packet.encode("ascii"), (a.pc, PORT))
                d["next"] = now + PERIOD[d["mode"]]
        wait = max(0.0, min([d["next"] for d in devices if d["mode"] != "off"] or [now + 1.0]) - now)
        ready, _, _ = select.select([d["sock"] for d in devices], [], [], wait)
        for d in devices:
            if d["sock"] in ready:
                data, sender = d["sock"].recvfrom(512)
                try:
                    cmd = json.loads(data.decode("ascii")).get("CMD")
                except ValueError:
                    continue
                mode = {"cmd_MEASURE": "measure", "cmd_IDLE": "idle", "cmd_OFF": "off"}.get(cmd)
                if mode:
                    d["mode"] = mode
                    d["next"] = 0.0
                    print(d["id"], cmd, "from", sender[0], flush=True)


if __name__ == "__main__":
    main()
