#!/bin/bash
# Starts the PBX stand-in (stubs/PBXServer) on wss://localhost:8002 (its port from
# stubs/PBXServer/pbxserver.json), with a self-signed certificate for localhost made once in
# stubs/PBXServer/cert/ and trusted by Mono. Builds it first if needed. Further arguments go to
# the stand-in, e.g. --port 8003, or --ws for plain ws://.
set -e
cd "$(dirname "$0")"
dir=stubs/PBXServer
exe=$dir/bin/Debug/net48/PBXServer.exe
if [ ! -f "$exe" ] || [ -n "$(find $dir/*.cs $dir/*.csproj Common/src -newer "$exe" | head -1)" ]; then
	dotnet build $dir -nologo -v q
fi
cert=$dir/cert
if [ ! -f $cert/cert.pfx ]; then
	mkdir -p $cert
	openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost \
		-addext "subjectAltName=DNS:localhost,IP:127.0.0.1" -keyout $cert/key.pem -out $cert/cert.pem 2>/dev/null
	# Mono reads only the older PKCS#12 ciphers.
	openssl pkcs12 -export -in $cert/cert.pem -inkey $cert/key.pem -out $cert/cert.pfx -passout pass: \
		-keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
fi
# Mono's TLS checks the server certificate against the user's trust store.
cert-sync --quiet --user $cert/cert.pem
exec mono $exe --settings $dir/pbxserver.json --cert $cert/cert.pfx "$@"
