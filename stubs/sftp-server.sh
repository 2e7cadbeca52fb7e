#!/usr/bin/env bash
# Stand-in for the company's SFTP server, which can't be reached from here: Debian's OpenSSH
# serving SFTP on 127.0.0.1 port 22 (SftpClient's default port) for the user and password of
# src/App.config. The user's home is the server's root, where the packages lie under SYS/ and API/.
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
ssh-keygen -A >/dev/null
mkdir -p /run/sshd
conf=$(mktemp /tmp/sftp-server.XXXXXX.conf)
cat > "$conf" <<CONF
ListenAddress 127.0.0.1
Port 22
HostKey /etc/ssh/ssh_host_ed25519_key
HostKey /etc/ssh/ssh_host_rsa_key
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
