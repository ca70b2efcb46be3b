#!/usr/bin/env python3
"""Stand-in for the BradaVo licence server, which can't be had here.

Speaks the protocol of src/BradaVo/LicenseService.cs on 127.0.0.1: a JSON POST of action, product,
machine and license, answered by a JSON object of allowed, message, expires and trial. It ALWAYS
refuses, with a message that fits the action; it knows no key and grants no trial.
Usage: license-server.py [port]   (default 18765; 0 takes a free one). Prints the port it listens on.
"""
import json, sys
from http.server import BaseHTTPRequestHandler, HTTPServer

REFUSALS = {
    'activate': 'Bu lisans anahtarı tanınmıyor.',
    'verify': 'Kayıtlı lisans sunucuda bulunamadı veya süresi dolmuş.',
    'trial-start': 'Bu bilgisayarın 1 günlük deneme hakkı daha önce kullanılmış.',
    'trial-check': 'Bu bilgisayar için etkin bir deneme veya lisans yok.',
}


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        try:
            request = json.loads(self.rfile.read(int(self.headers.get('Content-Length', 0))))
            message = REFUSALS.get(request.get('action'), 'Bilinmeyen lisans işlemi.')
            if not request.get('machine'):
                message = 'Makine kimliği eksik.'
            status = 200
        except (ValueError, AttributeError):
            message, status = 'Geçersiz istek.', 400
        body = json.dumps({'allowed': False, 'message': message, 'expires': None, 'trial': False}).encode()
        self.send_response(status)
        self.send_header('Content-Type', 'application/json; charset=utf-8')
        self.send_header('Content-Length', str(len(body)))
        # Each answer ends its connection, so the client never sends on a socket the server closed.
        self.send_header('Connection', 'close')
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, fmt, *args):
        sys.stderr.write('license-server: ' + fmt % args + '\n')


if __name__ == '__main__':
    server = HTTPServer(('127.0.0.1', int(sys.argv[1]) if len(sys.argv) > 1 else 18765), Handler)
    print(server.server_address[1], flush=True)
    server.serve_forever()
