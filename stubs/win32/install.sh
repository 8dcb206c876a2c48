#!/bin/sh
# Set-up for the native stand-in stubs/win32 (Windows' certificate stores, key containers and time-zone
# data under Mono), for the current user (HOME). Usage: stubs/win32/install.sh PKIDIR   (made by stubs/pki.sh;
# running it again changes nothing). Through Mono's own APIs (the csharp script runner):
#   qroot, croot -> Root (Mono's Trust); qca -> CA; signer, revoked, commercial -> My, each with its private key
#   in a Mono key container (provider type 1, container = thumbprint, key number 2) and, for the stand-in,
#   in ~/.config/win32stub/keys/<thumbprint>.pem;
#   HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones\Central European Standard Time, value TZI.
set -e
export PKI="$(cd "$1" && pwd)" KEYS="${XDG_CONFIG_HOME:-$HOME/.config}/win32stub/keys"
mkdir -p "$KEYS"
S=$(mktemp --suffix=.cs)
trap 'rm -f "$S"' EXIT
cat > "$S" <<'CS'
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
string pki = Environment.GetEnvironmentVariable("PKI"), keys = Environment.GetEnvironmentVariable("KEYS");
try {
foreach (string n in "Root:qroot Root:croot CertificateAuthority:qca My:signer My:revoked My:commercial".Split(' ')) {
	string[] s = n.Split(':');
	X509Certificate2 c = s[0] == "My" ? new X509Certificate2(Path.Combine(pki, s[1] + ".p12"), "", X509KeyStorageFlags.Exportable)
		: new X509Certificate2(Path.Combine(pki, s[1] + ".pem"));
	X509Store store = new X509Store((StoreName)Enum.Parse(typeof(StoreName), s[0]), StoreLocation.CurrentUser);
	store.Open(OpenFlags.ReadWrite);
	foreach (X509Certificate2 old in store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, c.Subject, false))
		if (old.Thumbprint != c.Thumbprint) store.Remove(old);
	store.Add(new X509Certificate2(c.RawData));
	store.Close();
	if (s[0] != "My") continue;
	RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(new CspParameters(1, "Microsoft Enhanced Cryptographic Provider v1.0", c.Thumbprint) { KeyNumber = 2 });
	rsa.ImportParameters(((RSA)c.PrivateKey).ExportParameters(true));
	rsa.PersistKeyInCsp = false;
	rsa.PersistKeyInCsp = true;
	File.Copy(Path.Combine(pki, s[1] + ".key"), Path.Combine(keys, c.Thumbprint + ".pem"), true);
}
RegistryKey tz = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones\Central European Standard Time");
tz.SetValue("TZI", new byte[] { 0xC4, 0xFF, 0xFF, 0xFF, 0, 0, 0, 0, 0xC4, 0xFF, 0xFF, 0xFF,
	0, 0, 10, 0, 0, 0, 5, 0, 3, 0, 0, 0, 0, 0, 0, 0,
	0, 0, 3, 0, 0, 0, 5, 0, 2, 0, 0, 0, 0, 0, 0, 0 }, RegistryValueKind.Binary);
tz.Close();
} catch (Exception e) { Console.Error.WriteLine(e); Environment.Exit(1); }
CS
csharp "$S" < /dev/null
