#!/usr/bin/env python3
"""Stand-in for the customer's FTP host, on Debian's pyftpdlib. A player's videos go in
<root>/public_html<PlayerPath>/<PlayerID>/files, its thumbnail lands in .../<PlayerID>/thumbnail.
Like the customer's host, it answers SIZE in any transfer mode: pyftpdlib refuses it in ASCII mode;
and, as from a host across a network, a transfer's 226 comes a moment after its data connection
closes: on loopback it comes at once, and then the player's FtpWebRequest often reads no data.
Settings: FTP_USER (customer), FTP_PASSWORD (secret), FTP_ROOT (/tmp/player-ftp), FTP_PORT (2121)."""
import os

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import DTPHandler, FTPHandler
from pyftpdlib.servers import FTPServer


class DataChannel(DTPHandler):
    def close(self):
        if self._closed or not self._resp:
            return super().close()
        response, self._resp = self._resp, None
        super().close()
        self.cmd_channel.ioloop.call_later(0.1, self.cmd_channel.respond, response[0])


class Handler(FTPHandler):
    dtp_handler = DataChannel

    def ftp_SIZE(self, path):
        mode, self._current_type = self._current_type, "i"
        try:
            return super().ftp_SIZE(path)
        finally:
            self._current_type = mode


root = os.environ.get("FTP_ROOT", "/tmp/player-ftp")
os.makedirs(root, exist_ok=True)
Handler.authorizer = DummyAuthorizer()
Handler.authorizer.add_user(os.environ.get("FTP_USER", "customer"), os.environ.get("FTP_PASSWORD", "secret"),
                            root, perm="elradfmwMT")
FTPServer(("localhost", int(os.environ.get("FTP_PORT", "2121"))), Handler).serve_forever()
