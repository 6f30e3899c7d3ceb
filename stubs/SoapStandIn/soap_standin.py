#!/usr/bin/env python3
# Stand-in for the outside SOAP services of VelteRa3Host: KÖKIR (vehicle list, vehicle data, dictionary, measurement upload), BRIVOTO licence (always refuses), BRIVOTO config (stores uploads, never newer) and program update (never newer).
"""Listens on 127.0.0.1 (port 8090 unless --port). Paths as in VelteRa3Host.exe.config:
/kokir/... and /kokir-teszt/... (KÖKIR, one data set), /License.asmx, /Config.asmx, /Update.asmx.
KÖKIR data lives in STATE/kokir.xml (first copied from kokir.xml beside this file) and is updated
by the uploads; uploaded configs and site information go to STATE/config.xml."""
import argparse
import base64
import datetime
import os
import shutil
import threading
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

SOAP = "http://schemas.xmlsoap.org/soap/envelope/"
KOKIR_NS = "http://kokir-gateway.example"
TEMPURI = "http://tempuri.org/"
HERE = os.path.dirname(os.path.abspath(__file__))
lock = threading.Lock()


class Fault(Exception):
    pass


def local(tag):
    return tag.rsplit("}", 1)[-1]


def child_text(elem, name):
    for c in elem:
        if local(c.tag) == name:
            return c.text or ""
    return None


def hiba(kod=0, szoveg=""):
    return "<hiba><kod>%d</kod><szoveg>%s</szoveg></hiba>" % (kod, escape(szoveg))


class Store:
    def __init__(self, state):
        os.makedirs(state, exist_ok=True)
        self.kokir_path = os.path.join(state, "kokir.xml")
        self.config_path = os.path.join(state, "config.xml")
        if not os.path.exists(self.kokir_path):
            shutil.copyfile(os.path.join(HERE, "kokir.xml"), self.kokir_path)
        if not os.path.exists(self.config_path):
            ET.ElementTree(ET.Element("CONFIGSERVER")).write(self.config_path, encoding="utf-8", xml_declaration=True)

    # --- KÖKIR ---------------------------------------------------------------------------------
    def kokir(self, request):
        root = ET.parse(self.kokir_path).getroot()
        szotar = root.find("kokirmeroxmlszotarvalasz")
        waiting = [j for j in root.find("jarmuvek") if j.get("mert") != "true"]
        name = local(request.tag)
        if name == "kokirmeroxmllistakeres":
            items = "".join("<jarmu>%s</jarmu>" % "".join(
                "<%s>%s</%s>" % (f, escape(j.findtext(f, "")), f) for f in ("ugyszam", "fogadasid", "alvazszam", "rendszam"))
                for j in waiting)
            return "<kokirmeroxmllistavalasz>%s<szotarver>%s</szotarver><eftszotarver>%s</eftszotarver>%s</kokirmeroxmllistavalasz>" % (
                hiba(), szotar.findtext("szotarver"), szotar.findtext("eftszotarver"), items)
        if name == "kokirmeroxmljarmukeres":
            ugyszam = request.findtext("ugyszam", "")
            jarmu = next((j for j in waiting if j.findtext("ugyszam") == ugyszam), None)
            if jarmu is None:
                return "<kokirmeroxmljarmuvalasz>%s</kokirmeroxmljarmuvalasz>" % hiba(10, "Ismeretlen ügyszám: " + ugyszam)
            return "<kokirmeroxmljarmuvalasz>%s<azon><ugyszam>%s</ugyszam></azon>%s</kokirmeroxmljarmuvalasz>" % (
                hiba(), escape(ugyszam), ET.tostring(jarmu, encoding="unicode"))
        if name == "kokirmeroxmlszotarkeres":
            return ET.tostring(szotar, encoding="unicode")
        if name == "kokirmeroxmlmereskeres":
            ugyszam = request.findtext("azon/ugyszam", "")
            jarmu = next((j for j in waiting if j.findtext("ugyszam") == ugyszam), None)
            if jarmu is None:
                return "<kokirmeroxmlmeresvalasz>%s</kokirmeroxmlmeresvalasz>" % hiba(20, "Nincs mérésre váró jármű ezzel az ügyszámmal: " + ugyszam)
            if request.findtext("azon/fogadasid", "") != jarmu.findtext("fogadasid"):
                return "<kokirmeroxmlmeresvalasz>%s</kokirmeroxmlmeresvalasz>" % hiba(90001, "Hibás adat: fogadasid: nem egyezik")
            request.set("erkezett", now())
            root.find("meresek").append(request)
            jarmu.set("mert", "true")
            ET.ElementTree(root).write(self.kokir_path, encoding="utf-8", xml_declaration=True)
            return "<kokirmeroxmlmeresvalasz>%s</kokirmeroxmlmeresvalasz>" % hiba()
        raise Fault("Ismeretlen KÖKIR kérés: " + name)

    # --- BRIVOTO config --------------------------------------------------------------------------
    def config(self, op, body):
        root = ET.parse(self.config_path).getroot()
        configs = root.findall("CONFIG")
        if op == "SendInformation":
            info = ET.SubElement(root, "INFORMATION", DATE=now())
            info.text = child_text(body, "Information")
            ET.ElementTree(root).write(self.config_path, encoding="utf-8", xml_declaration=True)
            return "<ErrorCode>0</ErrorCode>"
        if op == "UploadConfig":
            version = len(configs) + 1
            date = now()
            ET.SubElement(root, "CONFIG", VERSION=str(version), DATE=date).text = child_text(body, "ConfigXml")
            ET.ElementTree(root).write(self.config_path, encoding="utf-8", xml_declaration=True)
            return "<ErrorCode>0</ErrorCode><Config><Version>%d</Version><Date>%s</Date></Config>" % (version, date)
        if op in ("GetLastConfigVersion", "DownloadLastConfig"):
            if not configs:
                return "<ErrorCode>1</ErrorCode><ErrorText>Nincs tárolt konfiguráció.</ErrorText>"
            last = configs[-1]
            data = "<ConfigXml>%s</ConfigXml>" % last.text if op == "DownloadLastConfig" else ""
            return "<ErrorCode>0</ErrorCode><Config><Version>%s</Version><Date>%s</Date>%s</Config>" % (
                last.get("VERSION"), last.get("DATE"), data)
        raise Fault("Nem támogatott művelet: " + op)


def now():
    return datetime.datetime.now().isoformat(timespec="seconds")


LICENCE_REFUSAL = "<ErrorCode>1</ErrorCode><ErrorText>Licenc nem adható ki.</ErrorText>"


def licence(op, body):
    if op == "HelloWorld":
        return "<HelloWorldResult>%s</HelloWorldResult>" % escape(child_text(body, "Text") or "")
    if op in ("GetSupportFileVersion", "GetSupportFilePath"):
        return "<%sResult></%sResult>" % (op, op)
    if op in ("GenerateProductLicense", "GetRegistrationInfo", "GenerateEndCode", "NewFunction", "NewGlobalFunction",
              "HardwareKeyRegistration", "AddOldHardwareKey", "DeviceCalibration"):
        return "<%sResult>%s</%sResult>" % (op, LICENCE_REFUSAL, op)
    raise Fault("Nem támogatott művelet: " + op)


def update(op, body):
    if op == "CheckProgramCRCs":
        return "<CheckProgramCRCsResult><ErrorCode>0</ErrorCode><FileCRCList/></CheckProgramCRCsResult>"
    if op == "DownloadUpdater":
        return "<DownloadUpdaterResult><ErrorCode>1</ErrorCode><ErrorText>Nincs újabb program verzió.</ErrorText></DownloadUpdaterResult>"
    raise Fault("Nem támogatott művelet: " + op)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        data = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        status = 200
        try:
            body = ET.fromstring(data).find("{%s}Body" % SOAP)[0]
            op = local(body.tag)
            path = self.path.rstrip("/")
            with lock:
                if path.startswith("/kokir"):
                    inner = child_text(body, "xml")
                    if inner is None:
                        raise Fault("Nem támogatott művelet: " + op)
                    answer = self.server.store.kokir(ET.fromstring(inner))
                    payload = "<k:%sResponse xmlns:k=\"%s\"><%sReturn>%s</%sReturn></k:%sResponse>" % (
                        op, KOKIR_NS, op, escape(answer), op, op)
                elif path == "/License.asmx":
                    payload = "<%sResponse xmlns=\"%s\">%s</%sResponse>" % (op, TEMPURI, licence(op, body), op)
                elif path == "/Config.asmx":
                    payload = "<%sResponse xmlns=\"%s\"><%sResult>%s</%sResult></%sResponse>" % (
                        op, TEMPURI, op, self.server.store.config(op, body), op, op)
                elif path == "/Update.asmx":
                    payload = "<%sResponse xmlns=\"%s\">%s</%sResponse>" % (op, TEMPURI, update(op, body), op)
                else:
                    raise Fault("Ismeretlen szolgáltatás: " + self.path)
        except Exception as ex:  # every failure goes back as a SOAP fault
            status = 500
            payload = "<s:Fault><faultcode>s:Server</faultcode><faultstring>%s</faultstring></s:Fault>" % escape(str(ex))
        out = ("<s:Envelope xmlns:s=\"%s\"><s:Body>%s</s:Body></s:Envelope>" % (SOAP, payload)).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(out)))
        self.end_headers()
        self.wfile.write(out)

    def log_message(self, fmt, *args):
        pass


def main():
    parser = argparse.ArgumentParser(description=__doc__)
    parser.add_argument("--port", type=int, default=8090)
    parser.add_argument("--state", default=os.path.join(HERE, "state"))
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.store = Store(args.state)
    print("SOAP stand-in on http://127.0.0.1:%d/ (data in %s)" % (args.port, args.state), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
