#!/usr/bin/env bash
# Stands in for a certificate Windows would trust for the maker's servers: a self-signed one for
# 127.0.0.1 and localhost, made here (cert/, git-ignored) and put in Mono's trust store for this
# user, so the program and the tests under Mono reach the stand-in server over HTTPS.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p cert
if ! openssl x509 -in cert/server.crt -noout -checkend 86400 >/dev/null 2>&1; then
  # A subject of its own per certificate: cert-sync files certificates by subject hash, and one
  # with the same name as the one it replaces would be added and then removed as the old one.
  # Mono's BTLS matches 127.0.0.1 only against a DNS name, not an IP address entry, so it is both.
  openssl req -x509 -newkey rsa:2048 -nodes -days 825 -subj "/CN=127.0.0.1/O=Yiddish Desktop stand-in $(date +%s%N)" \
    -addext "subjectAltName=IP:127.0.0.1,DNS:127.0.0.1,DNS:localhost" -addext "basicConstraints=critical,CA:TRUE" \
    -keyout cert/server.key -out cert/server.crt 2>/dev/null
fi
# Mono's HttpClient trusts what cert-sync put in ~/.config/.mono/new-certs.
cert-sync --quiet --user cert/server.crt
