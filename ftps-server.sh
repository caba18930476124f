#!/usr/bin/env bash
# Sets up and starts the FTPS server that FTPDrop uploads to and downloads from: Debian's vsftpd
# on 127.0.0.1:2121 with a certificate for localhost, signed by a CA that this machine and Mono
# trust; the FTP user ftpdrop (password ftpdrop), whose home is /srv/ftpdrop; and the folders of
# the folder "clinic" and the chart 1001. Run it as root; it restarts a server that it started.
set -euo pipefail

dir=/etc/ftpdrop-ftps
home=/srv/ftpdrop

for package in vsftpd openssl ca-certificates-mono; do
    if ! dpkg -s "$package" >/dev/null 2>&1; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq vsftpd openssl ca-certificates-mono
        break
    fi
done

mkdir -p "$dir" /var/run/vsftpd/empty
if [ ! -f "$dir/server.crt" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=FTPDrop test CA" \
        -keyout "$dir/ca.key" -out "$dir/ca.crt" 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" \
        -keyout "$dir/server.key" -out "$dir/server.csr" 2>/dev/null
    openssl x509 -req -in "$dir/server.csr" -CA "$dir/ca.crt" -CAkey "$dir/ca.key" -CAcreateserial -days 3650 \
        -extfile <(echo "subjectAltName=DNS:localhost") -out "$dir/server.crt" 2>/dev/null
    cp "$dir/ca.crt" /usr/local/share/ca-certificates/ftpdrop-test-ca.crt
    update-ca-certificates >/dev/null 2>&1
fi
cert-sync --quiet /etc/ssl/certs/ca-certificates.crt

id ftpdrop >/dev/null 2>&1 || useradd -m -d "$home" -s /bin/bash ftpdrop
echo ftpdrop:ftpdrop | chpasswd
mkdir -p "$home"/clinic/IMAGING/{1001/BUFFER,PERSONAL/1001/1/BUFFER,XRAY/1001/{1..7}/BUFFER} "$home"/Data/EDI
chown -R ftpdrop: "$home"

cat > "$dir/vsftpd.conf" <<CONF
listen=YES
listen_address=127.0.0.1
listen_port=2121
background=YES
anonymous_enable=NO
local_enable=YES
write_enable=YES
local_umask=022
chroot_local_user=YES
allow_writeable_chroot=YES
pasv_min_port=30000
pasv_max_port=30009
ssl_enable=YES
rsa_cert_file=$dir/server.crt
rsa_private_key_file=$dir/server.key
force_local_logins_ssl=YES
force_local_data_ssl=YES
require_ssl_reuse=NO
strict_ssl_read_eof=NO
strict_ssl_write_shutdown=NO
seccomp_sandbox=NO
secure_chroot_dir=/var/run/vsftpd/empty
pam_service_name=vsftpd
CONF

pkill -f "vsftpd $dir/vsftpd.conf" || true
sleep 0.5
vsftpd "$dir/vsftpd.conf"
for i in $(seq 50); do
    (echo > /dev/tcp/127.0.0.1/2121) 2>/dev/null && exit 0
    sleep 0.2
done
echo "vsftpd did not start" >&2
exit 1
