#!/bin/sh
# Stand-in for a qualified and a commercial certification authority: makes the test PKI with openssl.
# Usage: stubs/pki.sh DIR   (does nothing when DIR/done is younger than 20 days; else makes DIR anew, before
# its CRLs, valid for 30 days, run out)
# DIR gets, in PEM (.pem/.key), DER CRLs (.crl) and PKCS#12 without password (.p12):
#   qroot   qualified root; its Subject Key Identifier is the one X509CertificateType calls qualified
#   qca     qualified CA under qroot          qca.crl  its CRL (CRL number, AKI; revoked.pem keyCompromise with invalidity date)
#   signer  qualified signer under qca        tsa      TSA under qca, critical EKU timeStamping
#   revoked signer under qca, revoked         qroot.crl the root's CRL (empty)
#   croot   commercial root                   commercial  certificate under croot; croot.crl its CRL
set -e
D=$1
[ -n "$(find "$D/done" -mtime -20 2>/dev/null)" ] && exit 0
rm -rf "$D"; mkdir -p "$D"; cd "$D"
cat > ext.cnf <<'CNF'
[root]
basicConstraints=critical,CA:TRUE
keyUsage=critical,keyCertSign,cRLSign
subjectKeyIdentifier=hash
[qroot]
basicConstraints=critical,CA:TRUE
keyUsage=critical,keyCertSign,cRLSign
subjectKeyIdentifier=D9:AE:EB:F3:90:A9:D6:22:4D:5B:40:9A:D4:B4:7A:54:6D:FD:F7:A4
[ca]
basicConstraints=critical,CA:TRUE
keyUsage=critical,keyCertSign,cRLSign
subjectKeyIdentifier=hash
authorityKeyIdentifier=keyid:always
[user]
basicConstraints=CA:FALSE
keyUsage=critical,digitalSignature,nonRepudiation
subjectKeyIdentifier=hash
authorityKeyIdentifier=keyid:always
[tsa]
basicConstraints=CA:FALSE
keyUsage=critical,digitalSignature,nonRepudiation
extendedKeyUsage=critical,timeStamping
subjectKeyIdentifier=hash
authorityKeyIdentifier=keyid:always
[crl]
authorityKeyIdentifier=keyid:always
CNF
root() { # name subject section
  openssl req -new -newkey rsa:2048 -nodes -keyout $1.key -out $1.csr -subj "$2" 2>/dev/null
  openssl x509 -req -in $1.csr -signkey $1.key -set_serial 0x$(openssl rand -hex 8) -days 3650 -extfile ext.cnf -extensions $3 -out $1.pem 2>/dev/null
  rm -f $1.csr
}
issue() { # name subject issuer section
  openssl req -new -newkey rsa:2048 -nodes -keyout $1.key -out $1.csr -subj "$2" 2>/dev/null
  openssl x509 -req -in $1.csr -CA $3.pem -CAkey $3.key -set_serial 0x$(openssl rand -hex 10) -days 730 -extfile ext.cnf -extensions $4 -out $1.pem 2>/dev/null
  rm -f $1.csr
}
crl() { # issuer [revoked]
  mkdir -p db.$1; : > db.$1/index.txt; echo 01 > db.$1/crlnumber
  printf '[ca]\ndefault_ca=c\n[c]\ndatabase=db.%s/index.txt\ncrlnumber=db.%s/crlnumber\ndefault_md=sha1\ndefault_crl_days=30\ncrl_extensions=crlx\n[crlx]\nauthorityKeyIdentifier=keyid:always\n' $1 $1 > db.$1/ca.cnf
  [ -n "$2" ] && openssl ca -config db.$1/ca.cnf -cert $1.pem -keyfile $1.key -revoke $2.pem -crl_compromise $(date -u +%Y%m%d%H%M%SZ) 2>/dev/null
  openssl ca -config db.$1/ca.cnf -cert $1.pem -keyfile $1.key -gencrl -out $1.crl.pem 2>/dev/null
  openssl crl -in $1.crl.pem -outform DER -out $1.crl
}
p12() { openssl pkcs12 -export -in $1.pem -inkey $1.key -certfile $2.pem -out $1.p12 -passout pass: -name "$1" -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1; }
root qroot "/C=PL/O=Test Kwalifikowany/CN=Test Kwalifikowany Root" qroot
issue qca "/C=PL/O=Test Kwalifikowany/CN=Test Kwalifikowany CA" qroot ca
issue signer "/C=PL/O=Test/CN=Jan Testowy" qca user
issue tsa "/C=PL/O=Test Kwalifikowany/CN=Test Znacznik Czasu" qca tsa
issue revoked "/C=PL/O=Test/CN=Anna Odwolana" qca user
root croot "/C=PL/O=Test Komercyjny/CN=Test Komercyjny Root" root
issue commercial "/C=PL/O=Test/CN=Piotr Komercyjny" croot user
crl qca revoked; crl qroot; crl croot
for n in signer revoked tsa; do p12 $n qca; done; p12 commercial croot
touch done
