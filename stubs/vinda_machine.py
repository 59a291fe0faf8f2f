#!/usr/bin/env python3
"""Stand-in for one jigging machine (a device on the boat's network), for running R1Manager
without the hardware. It speaks the program's protocol (src/R1Manager/Connection): it broadcasts
its status over UDP 8086, connects back over TCP 8087 when told the program's address (BOP),
reports its state and settings, and carries out the commands it is sent. Every answer is computed
from its own state and what it was sent. Run it in a network namespace of its own, as
stubs/machine-netns.sh does, so that it has an address of its own.
"""
import argparse
import re
import socket
import threading
import time

PORT_UDP = 8086
PORT_TCP = 8087

# Settings the machine keeps: id -> [value, min, max]. The ranges are the machine's bounds.
SETTINGS = {
    10101: [8, 0, 16], 10102: [50, 0, 99], 10103: [40, 0, 99], 10104: [5000, 0, 19999],
    10105: [2000, 0, 19999], 10111: [30, 0, 99], 10112: [10, 0, 99], 10113: [10, 0, 99],
    10114: [200, 10, 500], 10115: [200, 10, 500], 10131: [1000, 0, 9999], 10132: [40, 0, 99],
    10133: [20, 0, 79], 10134: [20, 0, 99], 10135: [20, 0, 99], 10136: [10, 0, 99],
    10137: [200, 10, 500], 10141: [200, 10, 500], 10208: [0, 0, 1], 10210: [10, 0, 30],
    10604: [100, 0, 20000], 10705: [0, 0, 1],
}
MOTOR_STOP, MOTOR_UP, MOTOR_DOWN = 0, 2, 4
PACKET_HEADER = re.compile(rb'<ZALREREN><OTA><VER>(\d+)</VER><PACKET>(\d+)</PACKET><SIZE>(\d+)</SIZE>'
                           rb'<CHKSUM>(\d+)</CHKSUM><DATA>')
PACKET_FOOTER = b'</DATA></OTA></ZALREREN>'


def stm32_crc(data):
    """CRC-32 (poly 0x04C11DB7, seed 0xFFFFFFFF) over little-endian 32-bit words, zero-padded."""
    data = data + b'\0' * (-len(data) % 4)
    crc = 0xFFFFFFFF
    for i in range(0, len(data), 4):
        crc ^= int.from_bytes(data[i:i + 4], 'little')
        for _ in range(32):
            crc = ((crc << 1) ^ 0x04C11DB7) if crc & 0x80000000 else (crc << 1)
            crc &= 0xFFFFFFFF
    return crc


class Machine:
    def __init__(self, args):
        self.serial = args.serial
        self.program = args.program
        self.version = args.version
        self.answer_bop = not args.ignore_bop
        self.settings = {k: list(v) for k, v in SETTINGS.items()}
        self.fishing_system = args.fishing_system
        self.motor = MOTOR_STOP
        self.depth = 0          # mm
        self.bottom = args.bottom
        self.pseudobottom = 0
        self.lock = threading.Lock()
        self.conn = None
        self.ota = None         # update in progress: dict of version, size, packets, checksum, data
        self.udp = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
        self.udp.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
        self.udp.bind(('0.0.0.0', PORT_UDP))

    def log(self, text):
        print(f'[{self.serial}] {text}', flush=True)

    # ---- state ----
    def step(self):
        """One second of motor movement: down to the bottom, then up to the surface."""
        with self.lock:
            if self.motor == MOTOR_DOWN:
                self.depth = min(self.depth + 1500, self.bottom)
                if self.depth >= self.bottom:
                    self.motor = MOTOR_UP
            elif self.motor == MOTOR_UP:
                self.depth = max(self.depth - 1500, 0)
                if self.depth == 0:
                    self.motor = MOTOR_DOWN

    def electrical(self):
        running = self.motor != MOTOR_STOP
        volt = 245 if running else 251            # tenths of a volt
        rpm = self.settings[10114][0] if running else 0
        amps = 10 + self.settings[10102][0] if running else 3   # tenths of an ampere
        return volt, rpm, amps

    def settings_message(self):
        parts = [f'<4826>{self.fishing_system}'] + [f'<{k}>{v[0]}' for k, v in sorted(self.settings.items())]
        return f'<DNG><MSE><1>{self.serial},' + ','.join(parts) + '</MSE></DNG>'

    # ---- sending ----
    def send_tcp(self, text_or_bytes):
        data = text_or_bytes.encode('ascii') if isinstance(text_or_bytes, str) else text_or_bytes
        conn = self.conn
        if conn is None:
            return
        try:
            with self.lock:
                conn.sendall(data)
                # The program handles each read as one message: keep messages apart.
                time.sleep(0.05)
        except OSError:
            pass

    def broadcast_loop(self):
        while True:
            self.step()
            msg = (f'<DNG><BST>{self.serial},{self.motor},{self.depth},{self.pseudobottom},'
                   f'{self.bottom},0,{self.version}</BST></DNG>')
            try:
                self.udp.sendto(msg.encode('ascii'), (self.program, PORT_UDP))
            except OSError as ex:
                self.log(f'broadcast failed: {ex}')
            if self.conn is not None and self.ota is None:
                volt, rpm, amps = self.electrical()
                self.send_tcp(f'<DNG><MST>{self.serial},{self.motor},{self.depth},{self.pseudobottom},'
                              f'{self.bottom},{volt},{rpm},{amps}</MST></DNG>')
            time.sleep(1)

    def udp_loop(self):
        while True:
            data, sender = self.udp.recvfrom(4096)
            text = data.decode('ascii', 'replace')
            m = re.search(r'<ZALREREN><BOP>([\d.]+)</BOP></ZALREREN>', text)
            if not m:
                continue
            self.log(f'BOP from {sender[0]}: connect to {m.group(1)}')
            if not self.answer_bop:
                self.log('leaving BOP unanswered')
                continue
            if self.conn is not None:
                continue
            threading.Thread(target=self.tcp_session, args=(m.group(1),), daemon=True).start()

    # ---- the connection ----
    def tcp_session(self, address):
        try:
            conn = socket.create_connection((address, PORT_TCP), timeout=5)
        except OSError as ex:
            self.log(f'connect to {address}:{PORT_TCP} failed: {ex}')
            return
        conn.settimeout(None)
        self.conn = conn
        self.log('connected')
        time.sleep(0.2)
        self.send_tcp(self.settings_message())
        buffer = b''
        try:
            while True:
                chunk = conn.recv(65536)
                if not chunk:
                    break
                buffer += chunk
                buffer, closed = self.handle_buffer(buffer)
                if closed:
                    break
        except OSError:
            pass
        self.conn = None
        self.ota = None
        conn.close()
        self.log('disconnected')

    def handle_buffer(self, buffer):
        """Handles every whole message at the start of buffer; returns the rest and whether MCL came."""
        while buffer:
            if buffer.startswith(b'<DNG><MCL></DNG>'):
                self.log('MCL: closing')
                return b'', True
            header = PACKET_HEADER.match(buffer)
            if header:
                size = int(header.group(3))
                end = header.end() + size + len(PACKET_FOOTER)
                if len(buffer) < end:
                    return buffer, False
                self.ota_packet(int(header.group(2)), int(header.group(4)), buffer[header.end():header.end() + size])
                buffer = buffer[end:]
                continue
            end = buffer.find(b'</ZALREREN>')
            if end == -1:
                return buffer, False
            message = buffer[:end + len(b'</ZALREREN>')]
            buffer = buffer[len(message):]
            self.command(message[message.rfind(b'<ZALREREN>'):].decode('ascii', 'replace'))
        return buffer, False

    def command(self, text):
        self.log(f'got {text}')
        m = re.fullmatch(r'<ZALREREN><MWR><(\d+)>(?:<(INC|DEC|-?[\d.,]+)>|(-?[\d.,]+))</MWR></ZALREREN>', text)
        if m:
            self.write_setting(int(m.group(1)), m.group(2) or m.group(3))
            return
        m = re.fullmatch(r'<ZALREREN><MKY><GERVIBOTN>([01])</MKY></ZALREREN>', text)
        if m:
            self.pseudobottom = int(m.group(1))
            return
        if text == '<ZALREREN><MKY><ADALROFI></MKY></ZALREREN>':
            self.motor = MOTOR_DOWN if self.motor == MOTOR_STOP else MOTOR_STOP
            return
        if text == '<ZALREREN><OTA><CANCEL></OTA></ZALREREN>':
            self.ota = None
            self.log('update cancelled')
            return
        m = re.fullmatch(r'<ZALREREN><OTA><VER>(\d+)</VER><SIZE>(\d+)</SIZE><PACKETS>(\d+)</PACKETS>'
                         r'<CHKSUM>(\d+)</CHKSUM></OTA></ZALREREN>', text)
        if m:
            version, size, packets, checksum = (int(g) for g in m.groups())
            if packets == 0:
                self.log('empty update summary ignored')
                return
            self.ota = {'version': version, 'size': size, 'packets': packets, 'checksum': checksum, 'data': b''}
            self.request_packet(0)

    def write_setting(self, setting_id, operand):
        if setting_id not in self.settings:
            self.log(f'unknown setting {setting_id}')
            return
        value, low, high = self.settings[setting_id]
        if operand == 'INC':
            value += 1
        elif operand == 'DEC':
            value -= 1
        else:
            value = round(float(operand.replace(',', '.')))
        self.settings[setting_id][0] = max(low, min(high, value))
        self.send_tcp(self.settings_message())

    # ---- firmware update ----
    def request_packet(self, number):
        self.send_tcp(f'<DNG><OTA><SN>{self.serial}</SN><VER>{self.ota["version"]}</VER>'
                      f'<PACKET>{number}</PACKET></OTA></DNG>')

    def ota_packet(self, number, checksum, data):
        ota = self.ota
        if ota is None:
            return
        expected = len(ota['data']) // 1024
        if number != expected:
            self.log(f'packet {number} out of turn, wanted {expected}')
            return
        if sum(data) & 0xFFFF != checksum:
            self.send_tcp(f'<DNG><OTA><SN>{self.serial}</SN><ERROR>CHECKSUM</ERROR><PACKET>{number}</PACKET></OTA></DNG>')
            self.ota = None
            return
        ota['data'] += data
        if number + 1 < ota['packets']:
            self.request_packet(number + 1)
            return
        self.ota = None
        if len(ota['data']) == ota['size'] and stm32_crc(ota['data']) == ota['checksum']:
            self.log(f'update to version {ota["version"]} checked: {ota["size"]} bytes')
            self.version = ota['version']
            self.send_tcp('<DNG><OTA><OK></OTA></DNG>')
        else:
            self.send_tcp(f'<DNG><OTA><SN>{self.serial}</SN><ERROR>CHECKSUM</ERROR><PACKET>{number}</PACKET></OTA></DNG>')


def main():
    parser = argparse.ArgumentParser(description='A stand-in jigging machine for R1Manager.')
    parser.add_argument('--serial', default='1001', help='serial number')
    parser.add_argument('--program', required=True, help="the program's address (broadcasts go there)")
    parser.add_argument('--fishing-system', type=int, default=1, help='fishing system number (1-15)')
    parser.add_argument('--bottom', type=int, default=60000, help='bottom depth in mm')
    parser.add_argument('--version', type=int, default=150, help='program version the machine reports')
    parser.add_argument('--ignore-bop', action='store_true', help='leave BOP unanswered')
    machine = Machine(parser.parse_args())
    threading.Thread(target=machine.udp_loop, daemon=True).start()
    machine.log(f'broadcasting to {machine.program}:{PORT_UDP}')
    machine.broadcast_loop()


if __name__ == '__main__':
    main()
