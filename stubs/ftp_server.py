#!/usr/bin/env python3
"""Stand-in for the customer's FTP host, on Debian's pyftpdlib. A player's videos go in
<root>/public_html<PlayerPath>/<PlayerID>/files, its thumbnail lands in .../<PlayerID>/thumbnail.
Like the customer's host, it answers SIZE in any transfer mode: pyftpdlib refuses it in ASCII mode.
Settings: FTP_USER (customer), FTP_PASSWORD (secret), FTP_ROOT (/tmp/player-ftp), FTP_PORT (2121)."""
import os

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer


class Handler(FTPHandler):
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
