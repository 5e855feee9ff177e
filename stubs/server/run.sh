#!/usr/bin/env bash
# Starts the server stand-in (selmeza_server.py: middleware + update host) on 127.0.0.1 in the
# foreground, after pointing the code's host names at 127.0.0.1 in /etc/hosts (once; Wine and .NET
# use the host's resolver). Ports are the code's: 5000 (http://middleware.example:5000) and 443
# (https://downloads.example). HTTPS uses a certificate for downloads.example signed by a local
# stand-in CA made here in out/ (openssl). Wine 8 accepted it as it is (seen here); .NET on Linux
# trusts it only when told, e.g. SSL_CERT_FILE=<the system bundle plus out/ca.crt>.
#   stubs/server/run.sh [selmeza_server.py options, e.g. --events FILE --update-json FILE]
# Received events: stubs/server/out/events.ndjson. Stop it with kill <pid>.
set -euo pipefail
cd "$(dirname "$0")"

for name in middleware.example downloads.example; do
    grep -Eq "^127\.0\.0\.1[[:space:]]([^#]*[[:space:]])?$name([[:space:]]|$)" /etc/hosts ||
        echo "127.0.0.1 $name # SelmeZa server stand-in" >> /etc/hosts
done

mkdir -p out
if [ ! -f out/server.crt ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=SelmeZa stand-in CA" \
        -addext basicConstraints=critical,CA:TRUE -addext keyUsage=critical,keyCertSign,cRLSign \
        -keyout out/ca.key -out out/ca.crt 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=downloads.example" \
        -keyout out/server.key -out out/server.csr 2>/dev/null
    printf 'subjectAltName=DNS:downloads.example\nextendedKeyUsage=serverAuth\nbasicConstraints=CA:FALSE\nkeyUsage=digitalSignature,keyEncipherment\n' > out/server.ext
    openssl x509 -req -days 825 -in out/server.csr -CA out/ca.crt -CAkey out/ca.key -CAcreateserial \
        -extfile out/server.ext -out out/server.crt 2>/dev/null
fi

exec python3 selmeza_server.py --http-port 5000 --https-port 443 \
    --cert out/server.crt --cert-key out/server.key "$@"
