#!/usr/bin/env bash
# Stand-in for the company's SFTP server, which can't be reached from here: Debian's OpenSSH
# serving SFTP on 127.0.0.1 port 22 (SftpClient's default port) for the user and password of
# src/App.config. The user's home is the server's root, where the packages lie under SYS/ and API/.
# It serves the stand-in's own host key below, a throwaway key for 127.0.0.1 only, whose fingerprint
# is App.config's ftpHostKey.
# Run as root; it does nothing when port 22 already listens.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
setting() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" "$root/src/App.config"; }
user=$(setting ftpUser)
pass=$(setting ftpPass)

if ! id "$user" >/dev/null 2>&1; then
    useradd --create-home --shell /bin/bash "$user"
fi
echo "$user:$pass" | chpasswd
home=$(getent passwd "$user" | cut -d: -f6)
mkdir -p "$home/SYS" "$home/API"
chown -R "$user:" "$home"

if ss -ltn | grep -q '127.0.0.1:22 \|0.0.0.0:22 \|\*:22 '; then
    exit 0
fi
mkdir -p /run/sshd
conf=$(mktemp /tmp/sftp-server.XXXXXX.conf)
key=$(mktemp /tmp/sftp-server.XXXXXX.key)
cat > "$key" <<KEY
-----BEGIN OPENSSH PRIVATE KEY-----
b3BlbnNzaC1rZXktdjEAAAAABG5vbmUAAAAEbm9uZQAAAAAAAAABAAAAMwAAAAtzc2gtZW
QyNTUxOQAAACB/rkBg+YYT+30O1Tl85G8sWPVR4Dr2q+Pm1YT3k7pEjgAAAJBdQRvxXUEb
8QAAAAtzc2gtZWQyNTUxOQAAACB/rkBg+YYT+30O1Tl85G8sWPVR4Dr2q+Pm1YT3k7pEjg
AAAED5bhHzBFJ1FHHZz8oT+1uaM/kAoAlUcG1NhIP6pKBLfX+uQGD5hhP7fQ7VOXzkbyxY
9VHgOvar4+bVhPeTukSOAAAADXNmdHAtc3RhbmQtaW4=
-----END OPENSSH PRIVATE KEY-----
KEY
cat > "$conf" <<CONF
ListenAddress 127.0.0.1
Port 22
HostKey $key
PasswordAuthentication yes
KbdInteractiveAuthentication yes
UsePAM yes
Subsystem sftp internal-sftp
PidFile /run/sftp-server.pid
CONF
/usr/sbin/sshd -f "$conf"
for _ in $(seq 50); do
    ss -ltn | grep -q '127.0.0.1:22 ' && exit 0
    sleep 0.1
done
echo "sshd did not start" >&2
exit 1
