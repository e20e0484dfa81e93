"""Stand-in for a net radio station's stream server, to try `rec` on this machine.

python3 stubs/station.py PORT FILE [KBPS]
Listens on 127.0.0.1 at PORT. To every GET, whatever its path, it answers as a station's
server does: an HTTP/1.0 200 status line, Content-Type: audio/mpeg and a blank line, then the
bytes of FILE once, paced at KBPS kilobits a second (128 when not given), and closes.
"""
import socketserver
import sys
import time


class Station(socketserver.StreamRequestHandler):
    def handle(self):
        if not self.rfile.readline().startswith(b"GET "):
            return
        while self.rfile.readline().strip():  # the request's header
            pass
        step = KBPS * 1000 // 8 // 10  # a tenth of a second of the stream
        try:
            self.wfile.write(b"HTTP/1.0 200 OK\r\nContent-Type: audio/mpeg\r\n\r\n")
            for i in range(0, len(DATA), step):
                self.wfile.write(DATA[i:i + step])
                time.sleep(0.1)
        except OSError:  # the listener hung up
            pass


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    if len(sys.argv) < 3:
        sys.exit("usage: station.py PORT FILE [KBPS]")
    with open(sys.argv[2], "rb") as f:
        DATA = f.read()
    KBPS = int(sys.argv[3]) if len(sys.argv) > 3 else 128
    with Server(("127.0.0.1", int(sys.argv[1])), Station) as server:
        server.serve_forever()
