# The FTP side of the stand-in instrument, written for this project: pyftpdlib's own server on 127.0.0.1 at port 21
# (FTPHelper names no port) serves a folder as the instrument's disk (it holds "Hard Disk"), for instrument firmware
# releases below 1703, with which the program moves files over FTP.
#
#     /usr/bin/python3 instrument_ftp.py <disk folder> <instrument user>...
#
# FTPHelper logs in as the instrument user followed by the PC program's process id (the name the FTP enable request
# gives the instrument); the password is not checked, since the PC never gives the instrument one and the program's
# callers pass different ones. The listing is in the fixed columns that FTPHelper parses.
import os
import re
import stat
import sys
import time

from pyftpdlib.authorizers import AuthenticationFailed, DummyAuthorizer
from pyftpdlib.filesystems import AbstractedFS
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

DISK = sys.argv[1]
LOGIN = re.compile("^(%s)[0-9]+$" % "|".join(re.escape(user) for user in sys.argv[2:]))


class InstrumentAuthorizer(DummyAuthorizer):
    """Accepts an instrument user followed by a process id, with the disk as home: list, read, write, delete."""

    def validate_authentication(self, username, password, handler):
        if not LOGIN.match(username):
            raise AuthenticationFailed("Unknown user")
        if not self.has_user(username):
            self.add_user(username, "", DISK, perm="elrdw")


class InstrumentFS(AbstractedFS):
    """A line per entry: "MM-dd-yy  HH:mm", then "<DIR>" and the name, or the size and the name from column 37."""

    def format_list(self, basedir, listing, ignore_err=True):
        for name in listing:
            try:
                st = self.lstat(os.path.join(basedir, name))
            except OSError:
                continue
            size = "       <DIR>         " if stat.S_ISDIR(st.st_mode) else "%21d" % st.st_size
            date = time.strftime("%m-%d-%y  %H:%M", time.localtime(st.st_mtime))
            yield ("%s%s %s\r\n" % (date, size, name)).encode("utf8", self.cmd_channel.unicode_errors)


handler = FTPHandler
handler.authorizer = InstrumentAuthorizer()
handler.abstracted_fs = InstrumentFS
FTPServer(("127.0.0.1", 21), handler).serve_forever()
