/*
 * Extends X509Certificate2 with display helpers and a CRL-based validation routine. The display
 * members reformat the base data: serial numbers as spaced hex or decimal, a SHA-1 thumbprint as
 * spaced hex, validity dates as culture long strings, and the issuer name rebuilt from its DER
 * bytes in RFC 2253 order. Validation starts in a public Verify overload, which runs the private
 * Verify on the certificate itself. That call builds an X509Chain with revocation checking off,
 * finds CRLs either in a certificate store or in caller-supplied collections, and checks the
 * certificate against them. The same chain object is then reused to verify each further chain
 * element, and the per-element results are merged into one X509CertificateStatus. Finding CRLs
 * signed by a same-named certificate recurses back into Verify for that certificate.
 */
using System;
using System.Collections;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Cryptography2.BigInteger;
using Cryptography2.ASN;
using Cryptography2.CRLs;

namespace Cryptography2.Certificates
{
	/// <summary>
	/// The wrapped certificate's data is taken through the base constructor; several members below
	/// hide base members of the same name with versions that return reformatted or wrapped values.
	/// </summary>
	public class Certificate: System.Security.Cryptography.X509Certificates.X509Certificate2
	{
		/// <summary>
		/// Zdefiniowane atrybuty odróżnionej nazwy
		/// </summary>
		private string[] knownDistinguishedNames = {
													   "2.5.4.3", "CN",
													   "2.5.4.6", "C",
													   "2.5.4.7", "L",
													   "2.5.4.8", "ST",
													   "2.5.4.10", "O",
													   "2.5.4.11", "OU",
													   "2.5.4.9", "STREET",
													   "0.9.2342.19200300.100.1.25", "DC",
													   "0.9.2342.19200300.100.1.1", "UID"
												   };

		public Certificate(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
			: base(certificate)
		{
		}

		#region Information from X509Certificate

		/// <summary>
		/// Zwraca certyfikat w postaci instancji klasy X509Certificate2.
		/// </summary>
		public System.Security.Cryptography.X509Certificates.X509Certificate2 X509Certificate2
		{
			get
			{
				// Builds a new X509Certificate2 from this instance on every read; Type and both
				// public Verify overloads pass this object on.
				return new System.Security.Cryptography.X509Certificates.X509Certificate2(this);
			}
		}

		/// <summary>
		/// Zwraca szesnastkową (base16) reprezentację numeru seryjnego certyfikatu.
		/// </summary>
		/// <returns></returns>
		public override string GetSerialNumberString()
		{
			string s=string.Empty;
			byte[] bytes=GetSerialNumber();
			// GetSerialNumber yields the bytes least significant first, so walking backwards
			// prints the most significant byte first; e.g. bytes {0x01, 0xAB} give " ab" then " ab
			// 01", and Trim removes the leading space to return "ab 01".
			for(int i=(bytes.Length-1);i>=0;i--)
			{
				s=string.Format("{0} {1:x2}",s,bytes[i]);
			}
			return s.Trim();
		}

		/// <summary>
		/// Zwraca szesnastkową wartość numeru seryjnego przydzielonego przez CA.
		/// </summary>
		public string SerialNumber
		{
			get
			{
				return this.GetSerialNumberString();
			}
		}

		/// <summary>
		/// Zwraca dziesiętną (base10) reprezentację numeru seryjnego.
		/// </summary>
		/// <returns></returns>
		public string GetSerialNumberIntegerString()
		{
			byte[] src=GetSerialNumber();
			sbyte[] bytes=new sbyte[src.Length];
			for(int i=0;i<src.Length;i++)
			{
				// Reverses into big-endian order for BigInteger; the cast keeps the bit pattern,
				// so 0xFF becomes -1, and the sign 1 is passed separately from these magnitude
				// bytes.
				bytes[src.Length-i-1]=(sbyte)src[i];
			}
			BigInteger.BigInteger bi=new BigInteger.BigInteger(1,bytes);
			return bi.ToString(10).Trim();
		}

		/// <summary>
		/// Zwraca dziesiętną wartość numeru seryjnego.
		/// </summary>
		public string SerialNumberInteger
		{
			get
			{
				return GetSerialNumberIntegerString();
			}
		}

		/// <summary>
		/// Zwraca informację o kluczu publicznym.
		/// </summary>
		public string PublicKeyInfo
		{
			get
			{
				// Yields e.g. "RSA (2048 bity)": the key algorithm's friendly name followed by the
				// key size in bits.
				return string.Format("{0} ({1} bity)", PublicKey.Oid.FriendlyName, PublicKey.Key.KeySize.ToString());
			}
		}

		/// <summary>
		/// Zwraca true, gdy o dacie podanej w dateTime certyfikat jest z poza okresu ważności.
		/// </summary>
		/// <param name="dateTime"></param>
		/// <returns></returns>
		public bool Expired(System.DateTime dateTime)
		{
			// NotBefore and NotAfter are local times, so both are converted to UTC and dateTime is
			// expected in UTC; the comparisons are strict, so a time exactly at either bound
			// counts as within the validity period and returns false.
			return dateTime<this.NotBefore.ToUniversalTime() || this.NotAfter.ToUniversalTime()<dateTime;
		}

		/// <summary>
		/// Pobiera wartość pola NotBefore w postaci lancuchowej bez czasu.
		/// </summary>
		/// <returns></returns>
		public override string GetEffectiveDateString()
		{
			// Long date formatting follows the current culture, and the value is local time
			// because NotBefore is local.
			return this.NotBefore.ToLongDateString();
		}

		/// <summary>
		/// Pobiera wartość pola NotBefore w postaci lancuchowej z czasem.
		/// </summary>
		/// <returns></returns>
		public string GetEffectiveDateTimeString()
		{
			return string.Format("{0} {1}",this.NotBefore.ToLongDateString(),this.NotBefore.ToLongTimeString());
		}

		/// <summary>
		/// Pobiera wartość pola NotAfter w postaci lancuchowej bez czasu.
		/// </summary>
		/// <returns></returns>
		public override string GetExpirationDateString()
		{
			return this.NotAfter.ToLongDateString();
		}

		/// <summary>
		/// Pobiera wartość pola NotAfter w postaci lancuchowej z czasem.
		/// </summary>
		/// <returns></returns>
		public string GetExpirationDateTimeString()
		{
			return string.Format("{0} {1}",this.NotAfter.ToLongDateString(),this.NotAfter.ToLongTimeString());
		}

		/// <summary>
		/// Zwraca odróżnioną nazwę wydawcy certyfikatu w postaci
		/// nazwa atrybutu=wartość; nazwa atrybutu=wartość; itd.
		/// </summary>
		public string Issuer
		{
			get
			{
				return this.IssuerName.Name;
			}
		}

		/// <summary>
		/// Zwraca odróżnioną nazwę wydawcy certyfikatu.
		/// </summary>
		public X500CertificateName IssuerName
		{
			get
			{
				// Wraps the base issuer name in X500CertificateName on each read; Issuer returns
				// its Name.
				return new X500CertificateName(base.IssuerName);
			}
		}

		/// <summary>
		/// Zwraca prostą nazwę wydawcy certyfikatu.
		/// </summary>
		public string IssuerSimplyName
		{
			get
			{
				// true selects the issuer; SubjectSimplyName passes false for the subject.
				return this.GetNameInfo(X509NameType.SimpleName,true);
			}
		}
		
		/// <summary>
		/// Zwraca atrybuty certyfikatu dla odróżnionej nazwy w postaci lancuchowej
		/// </summary>
		/// <param name="oid"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		private string X509DistinguishedName(string oid,byte[] value)
		{
			// oid and value are both required; an empty oid counts as missing and also throws
			// ArgumentNullException.
			if(oid==string.Empty || oid==null || value==null)
			{
				throw new ArgumentNullException();
			}
			string result=string.Empty;
			int i=-1;
			for(int j=0;j<knownDistinguishedNames.Length;j=j+2)
			{
				if(knownDistinguishedNames[j]==oid)
				{
					i=(j=j+1);
					break;
				}
			}
			if(i>-1)
			{
				result=string.Format("{0}={1}",knownDistinguishedNames[i],ASNProcessor.Utf8StringDecode(value));
			}
			else
			{
				// Unknown OIDs use the RFC 2253 form oid=#hex, writing every byte of value, which
				// the caller fills from the element's tag onward, as two lowercase hex digits.
				result=string.Format("{0}=#",oid);
				for(int j=0;j<value.Length;j++)
				{
					result+=string.Format("{0:x2}",value[j]);
				}
			}
			return result;
		}

		/// <summary>
		/// Zwraca odróznioną nazwę wydawcy certyfikatu w formacie RFC 2253
		/// </summary>
		/// <param name="issuerName"></param>
		/// <returns></returns>
		private string GetRFC2253IssuerName(X500DistinguishedName issuerName)
		{
			if(issuerName==null)
			{
				throw new ArgumentNullException();
			}
			// Collects one "name=value" string per attribute in DER order; the join at the end
			// reverses it.
			ArrayList dN=new ArrayList();
			
			MemoryStream ms=new MemoryStream();
			ms.Write(issuerName.RawData,0,issuerName.RawData.Length);
			ms.Position=0;

			long length=0;
			int len=0;
			byte[] tmp=null;
			
			// The Name is expected to start with a SEQUENCE tag 0x30, whose length is consumed so
			// the stream stands at the first set; otherwise only the tag byte is consumed.
			byte tag=(byte)ms.ReadByte();
			if(tag==0x30)
			{
				len=ASNProcessor.DataLengthDecode(ms,ref length);
			}

			string oid=string.Empty;

			// This tag, read before the loop and again at its end, is the set tag in front of each
			// attribute; its value is not checked.
			tag=(byte)ms.ReadByte();
			while(ms.Position<ms.Length)
			{
				// Skips the set's length octets; the loop ends once the stream position reaches
				// the end of RawData.
				len=ASNProcessor.DataLengthDecode(ms,ref length);
				
				tag=(byte)ms.ReadByte();
				if(tag==0x30)
				{
					len=ASNProcessor.DataLengthDecode(ms,ref length);
				}

				tag=(byte)ms.ReadByte();
				// Only an OBJECT IDENTIFIER tag 0x06 is accepted as the attribute type; anything
				// else closes the stream and throws InvalidDataException.
				if(tag==0x06)
				{
					len=ASNProcessor.DataLengthDecode(ms,ref length);
					tmp=new byte[len+length+1];
					// The rewind of length+1 bytes and the buffer size len+length+1 treat length
					// as the count of length octets just read, so tmp receives the element from
					// its tag on for OidDecode.
					ms.Position=ms.Position-length-1;
					ms.Read(tmp,0,tmp.Length);
					oid=ASNProcessor.OidDecode(tmp);
				}
				else
				{
					ms.Close();
					throw new InvalidDataException();
				}

				// The value's tag is read only to reach its length, so any string type is
				// accepted; the same rewind puts the full element into tmp.
				tag=(byte)ms.ReadByte();
				len=ASNProcessor.DataLengthDecode(ms,ref length);
				tmp=new byte[len+length+1];
				ms.Position=ms.Position-length-1;
				ms.Read(tmp,0,tmp.Length);
				dN.Add(X509DistinguishedName(oid,tmp));

				tag=(byte)ms.ReadByte();
			}

			StringBuilder sb=new StringBuilder();
			if(dN.Count>0)
			{
				// RFC 2253 writes the last RDN first, hence the reverse walk; attributes read as
				// C, O, CN come out "CN=...,O=...,C=...", with no comma after the final one and an
				// empty string for an empty name.
				for(int i=(dN.Count-1);i>=0;i--)
				{
					sb.Append(dN[i]);
					if(i>0)
					{
						sb.Append(",");
					}
				}
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// Zwraca odróżnioną nazwę wydawcy certyfikatu w formacie RFC 2253
		/// </summary>
		public string RFC2253IssuerName
		{
			get
			{
				// Parses base.IssuerName, the framework's X500DistinguishedName, whose RawData
				// carries the DER bytes.
				return GetRFC2253IssuerName(base.IssuerName);
			}
		}

		/// <summary>
		/// Zwraca odróżnioną nazwę podmiotu, dla którego wydano certyfikat.
		/// </summary>
		public string Subject
		{
			get
			{
				return this.SubjectName.Name;
			}
		}

		/// <summary>
		/// Zwraca odróżnioną nazwę podmiotu, dla którego wydano certyfikat.
		/// </summary>
		public X500CertificateName SubjectName
		{
			get
			{
				return new X500CertificateName(base.SubjectName);
			}
		}

		/// <summary>
		/// Zwraca prostą nazwę podmiotu.
		/// </summary>
		public string SubjectSimplyName
		{
			get
			{
				return this.GetNameInfo(X509NameType.SimpleName,false);
			}
		}
		
		/// <summary>
		/// Zwraca skrót certyfikatu.
		/// </summary>
		/// <returns></returns>
		public override string GetCertHashString()
		{
			// Hashes the full DER encoding with SHA-1 and prints the bytes in hash order as spaced
			// lowercase hex, e.g. "3a 7f ..."; Thumbprint returns this spaced form.
			SHA1 sha1=SHA1.Create();
			byte[] hash=sha1.ComputeHash(this.RawData);
			string s=string.Empty;
			foreach(byte b in hash)
			{
				s=string.Format("{0} {1:x2}",s,b);
			}
			return s.Trim();
		}

		/// <summary>
		/// Zwraca wartość odcisku (skrótu) certyfikatu.
		/// </summary>
		public string Thumbprint
		{
			get
			{
				return this.GetCertHashString();
			}
		}

		/// <summary>
		/// Zwraca łańcuchową reprezentację skrótu wraz z nazwą funkcji użytej do jego obliczenia.
		/// </summary>
		public string ThumbprintInfo
		{
			get
			{
				// Constant naming the algorithm used by GetCertHashString; the two must change
				// together.
				return "sha1";
			}
		}
		#endregion

		#region Type of Certyficate

		public X509CertificateType Type
		{
			get
			{
				// Classification is done by X509CertificateType; its Value decides the qualified
				// filter in the CRL fallback of Verify.
				return new X509CertificateType(this.X509Certificate2);
			}
		}
		#endregion

		#region Validation Certificate

		public X509Chain GetX509ChainFromExtraStore(X509Certificate2 certificate, X509Certificate2Collection certificates, DateTime dateTime)
		{
			// Returns the chain with revocation checking off and VerificationTime set; every
			// member of certificates goes into ExtraStore, so certificates must not be null, while
			// a null certificate returns the chain unbuilt.
			X509Chain x509chain=new X509Chain();   
			x509chain.ChainPolicy.RevocationMode=X509RevocationMode.NoCheck;
			x509chain.ChainPolicy.VerificationTime=dateTime;
			X509Certificate2 x509;
			X509Certificate2Enumerator certificatesEnum=certificates.GetEnumerator();
			while(certificatesEnum.MoveNext())
			{
				x509=certificatesEnum.Current;
				x509chain.ChainPolicy.ExtraStore.Add(x509);
			}
			if(certificate!=null)
			{
				Chain.Build(ref x509chain,certificate);
			}
			return x509chain;
		}

		/// <summary>
		/// Returns false when any status entry equals PartialChain, and true for an empty
		/// ChainStatus; IntegralChain below does the same for NotSignatureValid.
		/// </summary>
		private bool FullChain(X509Chain x509Chain)
		{
			bool result=true;
			foreach(X509ChainStatus chainStatus in x509Chain.ChainStatus)
			{
				if(chainStatus.Status==X509ChainStatusFlags.PartialChain)
				{
					result=false;
					break;
				}
			}
			return result;
		}

		private bool IntegralChain(X509Chain x509Chain)
		{
			bool result=true;
			foreach(X509ChainStatus chainStatus in x509Chain.ChainStatus)
			{
				if(chainStatus.Status==X509ChainStatusFlags.NotSignatureValid)
				{
					result=false;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Checks every chain element with Expired at the chain's VerificationTime and stops at the
		/// first one outside its period.
		/// </summary>
		private bool TimeValidChain(X509Chain x509Chain)
		{
			bool result=true;
			Certificate x509;
			foreach(X509ChainElement chainElement in x509Chain.ChainElements)
			{
				x509=new Certificate(chainElement.Certificate);
				if(x509.Expired(x509Chain.ChainPolicy.VerificationTime))
				{
					result=false;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Keeps, in order, the CRLs whose Valid accepts dateTime; the input collection is left as
		/// it was.
		/// </summary>
		private CRLCollection TimeValidCrls(CRLCollection crls,DateTime dateTime)
		{
			CRLCollection result=new CRLCollection();
			foreach(CRL crl in crls)
			{
				if(crl.Valid(dateTime))
				{
					result.Add(crl);
				}
			}
			return result;
		}
		
		/// <summary>
		/// Used when no CRL extra store is given: for each CRL, looks for a certificate named like
		/// the subject's issuer, other than issuer, that signed the CRL and itself verifies, and
		/// returns at most one CRL.
		/// </summary>
		private CRLCollection IssuerCrls(CRLCollection crls,DateTime dateTime,X509Certificate2 issuer,X509Certificate2 subject,bool qualified)
		{
			CRLCollection result=new CRLCollection();
			X509Store store=new X509Store(StoreName.CertificateAuthority,StoreLocation.CurrentUser);
			// OpenExistingOnly makes Open throw if the store does not exist.
			store.Open(OpenFlags.OpenExistingOnly);
			X509Certificate2Collection certificates;
			Certificate cert;
			foreach(CRL crl in crls)
			{
				certificates=store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName,subject.IssuerName.Name,false);
				// With no match in CertificateAuthority the store variable is switched to Root,
				// and later CRLs in this loop keep searching Root.
				if(certificates.Count==0)
				{
					store.Close();
					store=new X509Store(StoreName.Root,StoreLocation.CurrentUser);
					store.Open(OpenFlags.OpenExistingOnly);
					certificates=store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName,subject.IssuerName.Name,false);
				}
				foreach(X509Certificate2 certificate in certificates)
				{
					if(!object.ReferenceEquals(certificate,issuer) && crl.IssuedBy(certificate))
					{
						X509CertificateStatus status;
						cert=new Certificate(certificate);
						// Recursion: the candidate is verified through the public store overload,
						// which can lead back here for its own issuer.
						status=cert.Verify(StoreName.CertificateAuthority,StoreLocation.CurrentUser,dateTime);
						if(status==X509CertificateStatus.Valid)
						{
							if(qualified)
							{
								switch(cert.Type.Value)
								{
									case X509Type.Qualified:
									case X509Type.QualifiedCA:
									case X509Type.QualifiedTSA:
										result.Add(crl);
										break;
									default:
										// continue moves to the next candidate certificate; in the
										// qualified cases the break ends the switch and the break
										// after it ends the candidate loop.
										continue;
								}
							}
							else
							{
								result.Add(crl);
							}
							break;
						}
					}
				}
				// The first CRL added ends the search.
				if(result.Count>0)
				{
					break;
				}
			}
			store.Close();
			return result;
		}

		/// <summary>
		/// Extra-store variant: candidates must differ by reference from issuer yet share its
		/// subject name string, match the CRL issuer bytes exactly and have signed the CRL; unlike
		/// the store variant, several CRLs can be returned.
		/// </summary>
		private CRLCollection IssuerCrls(CRLCollection crls,DateTime dateTime,X509Certificate2Collection certificates,X509Certificate2 issuer,X509Certificate2 subject,bool qualified)
		{
			CRLCollection result=new CRLCollection();
			foreach(CRL crl in crls)
			{
				foreach(X509Certificate2 certificate in certificates)
				{
					if(!object.ReferenceEquals(certificate,issuer) && issuer.SubjectName.Name==certificate.SubjectName.Name)
					{
						// Byte comparison of the DER-encoded CRL issuer and candidate subject; a
						// length mismatch skips the loop and leaves equal false.
						bool equal=crl.Issuer.RawData.Length==certificate.SubjectName.RawData.Length;
						if(equal)
						{
							for(int i=0;i<crl.Issuer.RawData.Length;i++)
							{
								equal=crl.Issuer.RawData[i]==certificate.SubjectName.RawData[i];
								if(!equal)
								{
									break;
								}
							}
						}
						if(equal && crl.IssuedBy(certificate))
						{
							X509CertificateStatus status;
							Certificate cert=new Certificate(certificate);
							// Recursion with the full certificate and CRL collections, so the
							// candidate goes through the same chain and CRL checks.
							status=cert.Verify(certificates,crls,dateTime);
							if(status==X509CertificateStatus.Valid)
							{
								if(qualified)
								{
									// With no default case, a valid candidate of another type adds
									// nothing and the next candidate is tried.
									switch(cert.Type.Value)
									{
										case X509Type.Qualified:
										case X509Type.QualifiedCA:
										case X509Type.QualifiedTSA:
											result.Add(crl);
											break;
									}
								}
								else
								{
									result.Add(crl);
								}
							}
							// Once result holds any CRL, the first candidate that passes the name
							// and signature checks ends this CRL's candidate loop, even if that
							// candidate did not verify.
							if(result.Count>0)
							{
								break;
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns Valid unless the CRL lists x509 with a revocation date at or before dateTime;
		/// entries dated later are ignored.
		/// </summary>
		private X509CertificateStatus RevocationStatus(CRL crl,X509Certificate2 x509,DateTime dateTime)
		{
			X509CertificateStatus status=X509CertificateStatus.Valid;
			X509CRLEntry crlEntry=crl.X509CertificateRevoked(x509);
			if(crlEntry!=null)
			{
				if(crlEntry.RevocationDate<=dateTime)
				{
					status=X509CertificateStatus.Revoked;
					foreach(X509Extension xe in crlEntry.Extensions)
					{
						if(xe.Oid.Value=="2.5.29.21")
						{
							if(ASNProcessor.IntegerDecode(xe.RawData)==6L)
							{
								status=X509CertificateStatus.Hold;
								break;
							}
							else
							{
								status=X509CertificateStatus.Revoked;
								break;
							}
						}
					}
				}
			}
			return status;
		}

		/// <summary>
		/// Core check for one certificate: subject is tested against its issuer's CRLs, and type is
		/// the leaf's type, which decides the qualified filter; when chain is already built the
		/// caller must supply issuer.
		/// </summary>
		private X509CertificateStatus Verify(X509Chain chain,X509Certificate2Collection certificateExtraStore,CRLCollection crlExtraStore,StoreName storeName,StoreLocation storeLocation,X509Certificate2 issuer,X509Certificate2 subject,DateTime dateTime,X509Type type)
		{
			// The time check uses this instance's validity, not subject's; an expired result skips
			// every later step.
			X509CertificateStatus status=(this.Expired(dateTime) ? X509CertificateStatus.TimeNotValid : X509CertificateStatus.Valid);
			// Only the first call on a fresh chain builds it; later calls on the same chain reuse
			// its elements.
			if(chain.ChainElements.Count==0 && status==X509CertificateStatus.Valid)
			{
				if(certificateExtraStore!=null)
				{
					foreach(X509Certificate2 certificate in certificateExtraStore)
					{
						chain.ChainPolicy.ExtraStore.Add(certificate);
					}
				}
				chain.ChainPolicy.RevocationMode=X509RevocationMode.NoCheck;
				chain.ChainPolicy.VerificationTime=dateTime;
				Chain.Build(ref chain,subject);
				// Checks run in order and the first failure stays: partial chain, then a bad
				// signature, then an element outside its validity period.
				if(!FullChain(chain))
				{
					status=X509CertificateStatus.ChainNotBuild;
				}
				if(status==X509CertificateStatus.Valid && !IntegralChain(chain))
				{
					status=X509CertificateStatus.SignatureNotValid;
				}
				if(status==X509CertificateStatus.Valid && !TimeValidChain(chain))
				{
					status=X509CertificateStatus.ChainTimeNotValid;
				}
				if(status==X509CertificateStatus.Valid)
				{
					// Element 1 is the direct issuer; a one-element chain makes the certificate
					// its own issuer.
					issuer=chain.ChainElements[chain.ChainElements.Count==1 ? 0 : 1].Certificate;
				}
			}
			CRLCollection crls=new CRLCollection();
			if(status==X509CertificateStatus.Valid)
			{
				// Without crlExtraStore the store given by storeName and storeLocation is
				// searched; otherwise the extra store is searched for CRLs matching issuer by
				// signature.
				crls=crlExtraStore==null ? CRL.FindInStore(storeName,storeLocation,issuer,subject) : CRL.FindInExtraStore(crlExtraStore,issuer,X509CRLFindBy.Signature);
				if(crls.Count==0)
				{
					status=X509CertificateStatus.CrlNotFound;
				}
				else
				{
					crls=TimeValidCrls(crls,dateTime);
					if(crls.Count==0)
					{
						status=X509CertificateStatus.CrlTimeNotValid;
					}
				}
			}
			// Fallback: look up CRLs by issuer name and keep those that IssuerCrls can tie to
			// another valid certificate of that name; if none qualify, the earlier CRL status
			// stands.
			if(status==X509CertificateStatus.CrlNotFound || status==X509CertificateStatus.CrlTimeNotValid)
			{
				crls=crlExtraStore==null ? CRL.FindInStore(storeName,storeLocation,subject,X509CRLFindBy.IssuerName) : CRL.FindInExtraStore(crlExtraStore,issuer,X509CRLFindBy.IssuerName);
				if(crls.Count>0)
				{
					// A Qualified, QualifiedCA or QualifiedTSA type turns on the qualified filter;
					// the extra-store variant is handed the whole crlExtraStore, not the
					// name-matched set.
					crls=crlExtraStore==null ? IssuerCrls(crls,dateTime,issuer,subject,type==X509Type.Qualified || type==X509Type.QualifiedCA || type==X509Type.QualifiedTSA) : IssuerCrls(crlExtraStore,dateTime,certificateExtraStore,issuer,subject,type==X509Type.Qualified || type==X509Type.QualifiedCA || type==X509Type.QualifiedTSA);
					if(crls.Count>0)
					{
						crls=TimeValidCrls(crls,dateTime);
						status=(crls.Count==0 ? X509CertificateStatus.CrlTimeNotValid : X509CertificateStatus.Valid);
					}
				}
			}
			if(status==X509CertificateStatus.Valid)
			{
				// Any non-Valid result overwrites status, so a Hold can later become Revoked, and
				// Revoked stops the loop.
				foreach(CRL crl in crls)
				{
					X509CertificateStatus cstatus=RevocationStatus(crl,subject,dateTime);
					if(cstatus!=X509CertificateStatus.Valid)
					{
						status=cstatus;
					}
					if(status==X509CertificateStatus.Revoked)
					{
						break;
					}
				}
			}
			return status;
		}

		/// <summary>
		/// Weryfikuje łańcuch certyfikacji wykorzystując certyfikaty zapisane w magazynie storeName z lokalizacji storeLocation.
		/// </summary>
		/// <param name="storeName"></param>
		/// <param name="storeLocation"></param>
		/// <param name="dateTime"></param>
		/// <returns></returns>
		public X509CertificateStatus Verify(StoreName storeName,StoreLocation storeLocation,DateTime dateTime)
		{
			// The chain starts empty so the first private Verify call builds it, and it can then
			// be walked here.
			X509Chain certificateChain=new X509Chain();   
			X509Type certificateType=this.Type.Value;
			X509CertificateStatus result=Verify(certificateChain,null,null,storeName,storeLocation,null,this.X509Certificate2,dateTime,certificateType);
			if(result==X509CertificateStatus.Valid)
			{
				ArrayList status=new ArrayList();
				// Element 0 is this certificate, already checked; each later element i is checked
				// with element i+1 as issuer and the last element as its own issuer, while a
				// one-element chain skips the loop.
				for(int i=1;i<certificateChain.ChainElements.Count;i++)
				{
					X509CertificateStatus s=Verify(certificateChain,null,null,storeName,storeLocation,certificateChain.ChainElements[certificateChain.ChainElements.Count-1==i ? i : i+1].Certificate,certificateChain.ChainElements[i].Certificate,dateTime,certificateType);
					switch(s)
					{
						case X509CertificateStatus.Valid:
							s=X509CertificateStatus.Valid;
							break;
						case X509CertificateStatus.TimeNotValid:
							s=X509CertificateStatus.ChainTimeNotValid;
							break;
						default:
							// Any other status is shifted by 5 in the enum's underlying value;
							// which member results depends on the numbering of
							// X509CertificateStatus.
							s=s+5;
							break;
					}
					status.Add(s);
				}
				// ChainTimeNotValid or ChainRevoked wins at once; otherwise the numerically
				// greatest status is kept, e.g. underlying values 0, 9 and 10 leave 10.
				foreach(X509CertificateStatus s in status)
				{
					if(s==X509CertificateStatus.ChainTimeNotValid || s==X509CertificateStatus.ChainRevoked)
					{
						result=s;
						break;
					}
					else if(result<s)
					{
						result=s;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Weryfikuje łańcuch certyfikacji wykorzystując certyfikaty zapisane w certificates i listy CRL z crls.
		/// </summary>
		/// <param name="certificateStore"></param>
		/// <param name="crlStore"></param>
		/// <param name="dateTime"></param>
		/// <returns></returns>
		public X509CertificateStatus Verify(X509Certificate2Collection certificateStore,CRLCollection crlStore,DateTime dateTime)
		{
			X509Chain certificateChain=new X509Chain();   
			X509Type certificateType=this.Type.Value;
			// Same flow as the store overload but with the caller's collections; the
			// CertificateAuthority and CurrentUser arguments only matter when crlStore is null.
			X509CertificateStatus result=Verify(certificateChain,certificateStore,crlStore,StoreName.CertificateAuthority,StoreLocation.CurrentUser,null,this.X509Certificate2,dateTime,certificateType);
			if(result==X509CertificateStatus.Valid)
			{
				ArrayList status=new ArrayList();
				for(int i=1;i<certificateChain.ChainElements.Count;i++)
				{
					X509CertificateStatus s=Verify(certificateChain,certificateStore,crlStore,StoreName.CertificateAuthority,StoreLocation.CurrentUser,certificateChain.ChainElements[certificateChain.ChainElements.Count-1==i ? i : i+1].Certificate,certificateChain.ChainElements[i].Certificate,dateTime,certificateType);
					switch(s)
					{
						case X509CertificateStatus.Valid:
							s=X509CertificateStatus.Valid;
							break;
						case X509CertificateStatus.TimeNotValid:
							s=X509CertificateStatus.ChainTimeNotValid;
							break;
						default:
							s=s+5;
							break;
					}
					status.Add(s);
				}
				foreach(X509CertificateStatus s in status)
				{
					if(s==X509CertificateStatus.ChainTimeNotValid || s==X509CertificateStatus.ChainRevoked)
					{
						result=s;
						break;
					}
					else if(result<s)
					{
						result=s;
					}
				}
			}
			return result;
		}
		#endregion
		
		/// <summary>
		/// Maps each status to a Polish message for display; a value with no case returns an empty
		/// string.
		/// </summary>
		public static string StatusFriendlyName(X509CertificateStatus status)
		{
			string s=string.Empty;
			switch(status)
			{
				case X509CertificateStatus.Valid:
					s="Certyfikat poprawny";
					break;
				case X509CertificateStatus.SignatureNotValid:
					s="Ścieżka certyfikacji zawiera certyfikaty z niepoprawnie zweryfikowanym podpisem";
					break;
				case X509CertificateStatus.TimeNotValid:
					s="Certyfikat poza okresem ważności";
					break;
				case X509CertificateStatus.ChainNotBuild:
					s="Brak elementów ścieżki certyfikacji certyfikatu";
					break;
				case X509CertificateStatus.CrlNotFound:
					s="Brak poprawnej listy crl wydawcy certyfikatu";
					break;
				case X509CertificateStatus.CrlTimeNotValid:
					s="Nieaktualna lista crl wydawcy certyfikatu";
					break;
				case X509CertificateStatus.Revoked:
					s="Certyfikat unieważniony";
					break;
				case X509CertificateStatus.Hold:
					s="Certyfikat zawieszony";
					break;
				case X509CertificateStatus.ChainTimeNotValid:
					s="Ścieżka certyfikacji zawiera co najmniej jeden certyfikat poza okresem ważności";
					break;
				case X509CertificateStatus.ChainCrlNotFound:
					s="Brak poprawnej listy crl wydawcy jednego z certyfikatów ścieżki certyfikacji";
					break;
				case X509CertificateStatus.ChainCrlTimeNotValid:
					s="Nieaktualny crl wydawcy jednego z certyfikatów ścieżki certyfikacji";
					break;
				case X509CertificateStatus.ChainRevoked:
					s="Ścieżka certyfikacji zawiera co najmniej jeden unieważniony certyfikat";
					break;
				case X509CertificateStatus.ChainHold:
					s="Ścieżka certyfikacji zawiera co najmniej jeden zawieszony certyfikat";
					break;
			}
			return s;
		}
	}
}
