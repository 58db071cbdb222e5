#!/bin/bash
# Prepares a new Debian machine for the build and the tests; run as root from the repository root.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
apt-get update -qq
apt-get install -y -qq mono-devel libgdiplus xvfb xauth fonts-dejavu-core fonts-liberation \
    python3 openssl ca-certificates >/dev/null

# The services' stand-in (stubs/server) answers on these names, and serves HTTPS with a
# certificate made here and trusted by the system's store and by Mono's.
for name in courier.example send-host.example api.ysi-test.example; do
    grep -q "[[:space:]]$name\b" /etc/hosts || echo "127.0.0.1 $name" >> /etc/hosts
done
tls=/usr/local/share/obvoria-stub
if [ ! -f $tls/cert.pem ]; then
    mkdir -p $tls
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -keyout $tls/key.pem -out $tls/cert.pem \
        -subj "/CN=api.ysi-test.example" -addext "subjectAltName=DNS:api.ysi-test.example" 2>/dev/null
fi
cp $tls/cert.pem /usr/local/share/ca-certificates/obvoria-stub.crt
update-ca-certificates >/dev/null
# Mono keeps one certificate per subject: an earlier one of the same name would stay trusted.
rm -f /usr/share/.mono/new-certs/Trust/$(openssl x509 -in $tls/cert.pem -noout -subject_hash).0
cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
