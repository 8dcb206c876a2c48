/*
 * Loads a DER-encoded X.509 certificate revocation list into a native CryptoAPI CRL context and
 * exposes its fields, extensions and entries as managed values. Every constructor follows the same
 * path: it obtains a context pointer, copies the CRL_CONTEXT and then the CRL_INFO it points to,
 * and builds the extension and entry collections from CRL_INFO. Most properties read those cached
 * structs and copy bytes out of the native memory they point to, so that memory must stay alive
 * for as long as the object is used. Static FindInStore overloads walk a certificate store with
 * CertFindCRLInStore and wrap a duplicated context for each hit. IssuedBy checks the issuer by
 * comparing key identifiers and then verifying an RSA SHA-1 signature over the DER bytes parsed
 * from RawData.
 */
#region Usings

using System;
using System.Net;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Cryptography2.Certificates;
using Cryptography2.ASN;

#endregion

namespace Cryptography2.CRLs
{
	/// <summary>
	/// Wraps an X.509 certificate revocation list.
	/// </summary>
	public class CRL
	{
		#region Native Methods and Types
		/// <summary>
		/// Ansi marshaling turns the native OID string into a managed string, and the managed bool
		/// field is marshaled as a 4-byte BOOL, so the struct size used as the array stride in
		/// GetExtensions matches the native layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
			public struct CERT_EXTENSION
		{
			[MarshalAs(UnmanagedType.LPStr)]
			public String pszObjId;
			public bool fCritical;
			public CRYPTOAPI_BLOB Value;
		}

		/// <summary>
		/// Field order and types must match the native layout exactly, because PtrToStructure
		/// copies them straight from the pointer that CryptQueryObject or CertFindCRLInStore
		/// returns.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
			public struct CRL_CONTEXT
		{
			public uint dwCertEncodingType;
			public IntPtr pbCrlEncoded;
			public uint cbCrlEncoded;
			public IntPtr pCrlInfo;
			public IntPtr hCertStore;
		}

		/// <summary>
		/// The managed layout is read by X509CRLEntry; its size per platform is hard-coded in
		/// GetEntries rather than taken from Marshal.SizeOf.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
			public struct CRL_ENTRY
		{
			public CRYPTOAPI_BLOB SerialNumber;
			public System.Runtime.InteropServices.ComTypes.FILETIME RevocationDate;
			public Int32 cExtension;
			public IntPtr rgExtension;
		}

		/// <summary>
		/// Passed by reference to the ISSUED_FOR search; the FindInStore overloads fill
		/// pSubjectCert and, when given, pIssuerCert with certificate context handles.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
			public struct CRL_FIND_ISSUED_FOR_PARA
		{
			public IntPtr pSubjectCert;
			public IntPtr pIssuerCert;
		}

		/// <summary>
		/// The count and array-pointer pairs (cCRLEntry with rgCRLEntry, cExtension with
		/// rgExtension) drive the loops in GetEntries and GetExtensions.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
			public struct CRL_INFO
		{
			public Int32 dwVersion;
			public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
			public CRYPTOAPI_BLOB Issuer;
			public System.Runtime.InteropServices.ComTypes.FILETIME ThisUpdate;
			public System.Runtime.InteropServices.ComTypes.FILETIME NextUpdate;
			public uint cCRLEntry;
			public IntPtr rgCRLEntry;
			public uint cExtension;
			public IntPtr rgExtension;
		}

		/// <summary>
		/// cbData is a signed Int32 so that it can be passed directly as the length to Marshal.Copy
		/// and to managed array sizes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
			public struct CRYPTOAPI_BLOB 
		{
			public Int32 cbData;
			public IntPtr pbData;
		}

		[StructLayout(LayoutKind.Sequential)]
			public struct CRYPT_ALGORITHM_IDENTIFIER 
		{
			public IntPtr pszObjId;
			public CRYPTOAPI_BLOB Parameters;
		}

		/// <summary>
		/// Used only by HandleFromBlob, with the blob object type, so pvObject points to a
		/// CRYPTOAPI_BLOB in unmanaged memory and not to the raw bytes themselves.
		/// </summary>
		[DllImport("Crypt32.dll", SetLastError=true)]
		private static extern bool CryptQueryObject(uint dwObjectType, 
			IntPtr pvObject,  
			uint dwExpectedContentTypeFlags,  
			uint dwExpectedFormatTypeFlags,  
			uint dwFlags,  
			ref uint pdwMsgAndCertEncodingType,  
			ref uint pdwContentType,  
			ref uint pdwFormatType,  
			ref IntPtr phCertStore,  
			ref IntPtr phMsg,  
			ref IntPtr ppvContext);

		/// <summary>
		/// The last argument receives a pointer to the context that was added to the store; Install
		/// passes it but never reads it.
		/// </summary>
		[DllImport("Crypt32.dll", CharSet=CharSet.Auto, SetLastError=true)]	
		private static extern bool CertAddCRLContextToStore(
			IntPtr hCertStore, 
			IntPtr pCrlContext, 
			uint dwAddDisposition, 
			ref IntPtr ppStoreContext);		

		/// <summary>
		/// This overload takes the find parameter as a raw pointer, as the ISSUED_BY search needs,
		/// where the parameter is the issuer's certificate context handle.
		/// </summary>
		[DllImport("Crypt32.dll", CharSet=CharSet.Auto, SetLastError=true)]	
		private static extern IntPtr CertFindCRLInStore(
			IntPtr hCertStore, 
			uint dwCertEncodingType, 
			uint dwFindFlags, 
			uint dwFindType, 
			IntPtr pvFindPara, 
			IntPtr pPrevCrlContext);		

		/// <summary>
		/// This overload marshals a CRL_FIND_ISSUED_FOR_PARA by reference, for the ISSUED_FOR and
		/// ANY searches.
		/// </summary>
		[DllImport("Crypt32.dll", CharSet=CharSet.Auto, SetLastError=true)]	
		private static extern IntPtr CertFindCRLInStore(
			IntPtr hCertStore, 
			uint dwCertEncodingType, 
			uint dwFindFlags, 
			uint dwFindType, 
			ref CRL_FIND_ISSUED_FOR_PARA pvFindPara, 
			IntPtr pPrevCrlContext);		

		/// <summary>
		/// On success ppCrlEntry points to the matching entry inside this CRL's native memory, or
		/// stays zero when the certificate is not listed.
		/// </summary>
		[DllImport("Crypt32.dll", CharSet=CharSet.Auto, SetLastError=true)]	
		private static extern bool CertFindCertificateInCRL(
			IntPtr pCert,
			IntPtr pCrlContext,
			int dwFlags,
			IntPtr pvReserved,
			ref IntPtr ppCrlEntry);

		/// <summary>
		/// Adds a reference to the context, so the wrapping CRL stays valid after the find loop
		/// passes the original pointer back to CertFindCRLInStore as the previous context.
		/// </summary>
		[DllImport("Crypt32.dll", CharSet=CharSet.Auto, SetLastError=true)]	
		private static extern IntPtr CertDuplicateCRLContext(IntPtr pCrlContext);

		[DllImport("Crypt32.dll", SetLastError=true)]
		private static extern bool CertCloseStore(IntPtr hCertStore, uint dwFlags);

		[DllImport("Crypt32.dll", SetLastError=true)]
		private static extern bool CryptMsgClose(IntPtr hCryptMsg);

		/// <summary>
		/// The three flags restrict CryptQueryObject to an in-memory blob holding a binary (DER)
		/// CRL, so PEM text or other content types are rejected.
		/// </summary>
		private static uint CERT_QUERY_OBJECT_BLOB = 0x00000002;
		private static uint CERT_QUERY_CONTENT_FLAG_CRL = 0x00000008;
		private static uint CERT_QUERY_FORMAT_FLAG_BINARY = 0x00000002;
		#endregion Native Methods and Types
		
		/// <summary>
		/// Returns a native CRL context for DER bytes, or IntPtr.Zero on any failure, including
		/// null input, whose Length access throws inside the try block; callers turn the zero
		/// result into InvalidOperationException.
		/// </summary>
		unsafe private IntPtr HandleFromBlob(byte[] rawData)
		{
			IntPtr pCrlContext = IntPtr.Zero;
			try
			{
				uint formatType =0;
				uint contentType=0;
				uint encodingType=0;
				IntPtr store = IntPtr.Zero;
				IntPtr hMsg = IntPtr.Zero;

				// The blob needs its own unmanaged copy of the bytes, because the managed array
				// can be moved by the garbage collector while native code reads it.
				CRYPTOAPI_BLOB blob;
				blob.cbData = rawData.Length;
				blob.pbData = Marshal.AllocHGlobal(rawData.Length);
				Marshal.Copy(rawData,0,blob.pbData,rawData.Length);
				
                // The blob struct itself is also placed in unmanaged memory, since
                // CryptQueryObject takes a pointer to it.
                IntPtr ptrBlob = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CRYPTOAPI_BLOB)));
				Marshal.StructureToPtr(blob,ptrBlob,true);

				// The encoding, content and format type values are returned but not used; only the
				// context pointer is kept.
				bool queried=CryptQueryObject
					(
					CERT_QUERY_OBJECT_BLOB,ptrBlob,CERT_QUERY_CONTENT_FLAG_CRL,
					CERT_QUERY_FORMAT_FLAG_BINARY, 0, ref encodingType,
					ref contentType, ref formatType, ref store,
					ref hMsg, ref pCrlContext
					);
				// the context keeps its own copy of the CRL, and its store until the context is freed
				Marshal.FreeHGlobal(ptrBlob);
				Marshal.FreeHGlobal(blob.pbData);
				if(store!=IntPtr.Zero) CertCloseStore(store,0);
				if(hMsg!=IntPtr.Zero) CryptMsgClose(hMsg);
				// Throwing here sends a failed query to the catch block, which sets pCrlContext
				// back to zero before returning.
				if(!queried) throw new System.InvalidOperationException();
			}
			catch
			{
				// Any exception, including allocation or marshaling errors, reduces to a zero
				// handle; the cause is lost.
				pCrlContext = IntPtr.Zero;
			}
			return pCrlContext;
		}

		#region Internal Methods

		/// <summary>
		/// Extracts the first element inside the outer SEQUENCE, that is the to-be-signed part of
		/// the CRL over which IssuedBy computes its hash, as a whole element with tag and length;
		/// it returns null if parsing throws.
		/// </summary>
		private byte[] GetCRLContent(byte[] rawData)
		{
			byte[] content=null;
			MemoryStream ms = new MemoryStream();
			try
			{			
				ms.Write(rawData,0,rawData.Length);
				ms.Position=0;

				Int64 dataLength=0;
				Int32 lengthNumBytes=0;
				byte tmpByte=0;

				// 0x30 is the DER SEQUENCE tag; reading its length moves the stream into the outer
				// body without skipping it.
				tmpByte=(byte)ms.ReadByte();
				if(tmpByte==0x30)
				{
					lengthNumBytes=ASNProcessor.DataLengthDecode(ms, ref dataLength);
				}

				// The second SEQUENCE is the signed content; if this tag is not 0x30, content
				// stays null.
				tmpByte=(byte)ms.ReadByte();
				if(tmpByte==0x30)
				{
					lengthNumBytes=ASNProcessor.DataLengthDecode(ms, ref dataLength);
					// Sized by the formula as tag plus length bytes plus body: for example, if the
					// decoder reports 2 length bytes and a 300-byte body, the array holds 2+300+1
					// = 303 bytes.
					content= new byte[lengthNumBytes+dataLength+1];
					ms.Position=ms.Position-dataLength-1;
					ms.Read(content,0,content.Length);
				}

				ms.Close();			
			}
			catch 
			{
				if(ms!=null)
				{
					ms.Close();
				}
				content=null;
			}
			return content;
		}


		/// <summary>
		/// Walks the outer SEQUENCE to its second and third elements, returning the signature value
		/// bytes and writing the signature algorithm OID string to algorithm; it returns null if
		/// parsing throws.
		/// </summary>
		private byte[] GetCRLSignature(byte[] rawData, ref string algorithm)
		{
			byte[] signature=null;
			MemoryStream ms = new MemoryStream();
			try
			{			
				ms.Write(rawData,0,rawData.Length);
				ms.Position=0;

				Int64 dataLength=0;
				Int32 lengthNumBytes=0;
				byte tmpByte=0;

				tmpByte=(byte)ms.ReadByte();
				if(tmpByte==0x30)
				{
					lengthNumBytes=ASNProcessor.DataLengthDecode(ms, ref dataLength);
				}

				// The signed content is skipped here rather than read, by advancing past it.
				tmpByte=(byte)ms.ReadByte();
				if(tmpByte==0x30)
				{
					lengthNumBytes=ASNProcessor.DataLengthDecode(ms, ref dataLength);
					ms.Position += lengthNumBytes;
				}

				// The algorithm identifier SEQUENCE holds an OID (tag 0x06); that element is read
				// whole into signature only so that OidDecode can turn it into dotted text.
				tmpByte=(byte)ms.ReadByte();
				if(tmpByte==0x30)
				{
					lengthNumBytes=ASNProcessor.DataLengthDecode(ms, ref dataLength);
					tmpByte=(byte)ms.ReadByte();
					if(tmpByte==0x06)
					{
						lengthNumBytes=ASNProcessor.DataLengthDecode(ms, ref dataLength);
						signature = new byte[lengthNumBytes+dataLength+1];
						ms.Position=ms.Position-dataLength-1;
						ms.Read(signature,0,signature.Length);
						algorithm=ASNProcessor.OidDecode(signature);
					}
				}

				// An optional NULL (tag 0x05) for the algorithm parameters is stepped over.
				tmpByte=(byte)ms.ReadByte();
				if(tmpByte==0x05)
				{
					lengthNumBytes=ASNProcessor.DataLengthDecode(ms, ref dataLength);
					ms.Position=ms.Position+lengthNumBytes;
				}

				// For the BIT STRING (tag 0x03), the two position changes add up to one byte
				// forward from where the length decoder leaves the stream, stepping over the
				// unused-bits byte that starts a DER bit string before the signature bytes are
				// read.
				tmpByte=(byte)ms.ReadByte();
				if(tmpByte==0x03)
				{
					lengthNumBytes=ASNProcessor.DataLengthDecode(ms, ref dataLength)-1;
					ms.Position += dataLength+2;
					signature = new byte[lengthNumBytes];
					ms.Position=ms.Position-dataLength-1;
					ms.Read(signature,0,signature.Length);
				}

				ms.Close();			
			}
			catch 
			{
				if(ms!=null)
				{
					ms.Close();
				}
				signature=null;
			}
			return signature;
		}


		#endregion Internal Methods
		#region Public Constructors

		#region Constructor (void)

		/// <summary>
		/// Leaves every field at its default; ptrCrlContext stays zero, so X509CertificateRevoked
		/// throws and Extensions and Entries return null on such an instance.
		/// </summary>
		public CRL()
		{
		
		}

		#endregion Constructor (void)

		#region Constructor (byte[])

		/// <summary>
		/// Creates a new instance of an X509Crl object
		/// </summary>
		public CRL(byte[] rawData)
		{

			// Info must be read before GetExtensions and GetEntries, since both walk the arrays
			// that crlInfo points to.
			this.ptrCrlContext=HandleFromBlob(rawData);
			if(ptrCrlContext == IntPtr.Zero)
			{
				throw new System.InvalidOperationException();
			}
			// crlContext and crlInfo are copies of native structs, but their pointer fields still
			// refer to the native context's memory.
			this.crlContext = (CRL.CRL_CONTEXT) Marshal.PtrToStructure(ptrCrlContext, typeof(CRL.CRL_CONTEXT));
			this.crlInfo = (CRL.CRL_INFO) Marshal.PtrToStructure(this.crlContext.pCrlInfo, typeof(CRL.CRL_INFO));
			this.extensions = GetExtensions();
			this.entries = GetEntries();

		}

		#endregion Constructor (byte[])
		#region Constructor (IntPtr)
		/// <summary>
		/// Please be aware that if you dispose the CRL_CONTEXT you may be disposing unmanaged memory required by this CRL.
		/// You have been warned.
		/// </summary>
		/// <param name="crl"></param>
		public CRL(IntPtr crl)
		{
			// The pointer is taken as given, with no duplication, so the caller's context must
			// outlive this object.
			this.ptrCrlContext=crl;
			if(ptrCrlContext == IntPtr.Zero)
			{
				throw new System.InvalidOperationException();
			}
			this.crlContext = (CRL.CRL_CONTEXT) Marshal.PtrToStructure(ptrCrlContext, typeof(CRL.CRL_CONTEXT));
			this.crlInfo = (CRL.CRL_INFO) Marshal.PtrToStructure(this.crlContext.pCrlInfo, typeof(CRL.CRL_INFO));
			this.extensions = GetExtensions();
			this.entries = GetEntries();
		}
		#endregion Constructor (IntPtr)
		#region Constructor (string)


		/// <summary>
		/// Creates a new instance of an X509Crl object from a file
		/// </summary>
		public CRL(string fileName)
		{
			FileStream fs=null;
			byte[] crlData=null;
			
			// A failed file read is swallowed and leaves crlData null, so the error shows up below
			// as InvalidOperationException from the zero handle.
			try
			{
				fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
				crlData = new byte[fs.Length];
				fs.Read(crlData, 0, crlData.Length);
				fs.Close(); 
			}
			catch 
			{
				if(fs!=null)
				{
					fs.Close();
				}
				crlData=null;
			}				

			// HandleFromBlob also returns zero when the file holds PEM text or anything other than
			// a binary CRL.
			this.ptrCrlContext=HandleFromBlob(crlData);
			if(ptrCrlContext == IntPtr.Zero)
			{
				throw new System.InvalidOperationException();
			}
			this.crlContext = (CRL.CRL_CONTEXT) Marshal.PtrToStructure(ptrCrlContext, typeof(CRL.CRL_CONTEXT));
			this.crlInfo = (CRL.CRL_INFO) Marshal.PtrToStructure(this.crlContext.pCrlInfo, typeof(CRL.CRL_INFO));
			this.extensions = GetExtensions();
			this.entries = GetEntries();

		}


		#endregion Constructor (string)
		#region Constructor (string, WebProxy)

		/// <summary>
		/// Creates a new instance of an X509Crl object from an url with a
		/// specified proxy
		/// </summary>
		public CRL(string url, WebProxy proxy)
		{
		
			BufferedStream buffReader =null;
			MemoryStream outStream = null;
			

			byte[] b = null;
			try
			{
				// Any network or URI error is swallowed by the catch below, and HandleFromBlob
				// then decides whether the bytes in b form a CRL.
				Uri uri = new Uri(url);
			
				HttpWebRequest req = (HttpWebRequest) WebRequest.Create(uri);
				req.Proxy = proxy;

				req.Method = "GET";
				HttpWebResponse resp = (HttpWebResponse) req.GetResponse();
				buffReader  = new BufferedStream(resp.GetResponseStream());
				
				outStream = new MemoryStream();
				// The response is copied in chunks of up to 1,024,000 bytes into a MemoryStream,
				// so responses larger than one chunk are still read whole.
				b = new byte[1024000];
				int count = buffReader.Read(b, 0, b.Length);
				outStream.Write(b, 0, count);

				// Read returns 0 only at the end of the response stream; writing zero bytes after
				// the last read is harmless.
				while (count != 0)
				{
					count = buffReader.Read(b, 0, b.Length);
					outStream.Write(b, 0, count);
				}
				
				b = new byte[outStream.Length];
				outStream.Position = 0;
				outStream.Read(b,0,b.Length);

				outStream.Flush();
				outStream.Close();
				buffReader.Flush();
				buffReader.Close();
			}
			catch 
			{
				if(buffReader!=null)
				{
					buffReader.Close();
				}
				if(outStream!=null)
				{
					outStream.Close();
				}
			}			
			
			// Same final steps as the other constructors: zero handle throws, otherwise the
			// structs and collections are cached.
			this.ptrCrlContext=HandleFromBlob(b);
			if(ptrCrlContext == IntPtr.Zero)
			{
				throw new System.InvalidOperationException();
			}
			this.crlContext = (CRL.CRL_CONTEXT) Marshal.PtrToStructure(ptrCrlContext, typeof(CRL.CRL_CONTEXT));
			this.crlInfo = (CRL.CRL_INFO) Marshal.PtrToStructure(this.crlContext.pCrlInfo, typeof(CRL.CRL_INFO));
			this.extensions = GetExtensions();
			this.entries = GetEntries();
		}

		#endregion Constructor (string, WebProxy)
		#endregion Public Constructors

		#region Public Properties

		/// <summary>
		/// Retrieves the version stamp of this CRL.
		/// </summary>
		public int Version
		{
			get 
			{ 
				// The stored version is zero-based, so a stored 1 is reported as 2.
				return crlInfo.dwVersion+1; 
			}
		}
	
		/// <summary>
		/// Retrieves the sigature algorithm used by this CRL.
		/// </summary>
		public Oid SignatureAlgorithm
		{
			get 
			{
				// pszObjId points to an ANSI dotted OID string inside the native context.
				string algOid = Marshal.PtrToStringAnsi(crlInfo.SignatureAlgorithm.pszObjId);
				return new Oid(algOid);
			}
		}

		/// <summary>
		/// Gets the name of the Certification Authority that issued this CRL.
		/// </summary>
		public string IssuerSimplyName
		{
			get 
			{        
				// The DER-encoded issuer name is copied out of native memory for each call.
				byte[] rawResult = new byte[crlInfo.Issuer.cbData];
				Marshal.Copy(crlInfo.Issuer.pbData,rawResult,0,crlInfo.Issuer.cbData);
				X500DistinguishedName x500 = new X500DistinguishedName(rawResult);
				string tmp = x500.Format(false);
                // The serial-number attribute label is replaced with the literal text shown,
                // before the name is reduced.
                tmp = tmp.Replace("OID.2.5.4.5", "Numer seryjny");
                
                // Returns the value of the first CN attribute, else OU, else O, up to the next
                // comma and trimmed, with tags matched case-insensitively through ToUpper; for
                // "CN=Root CA, O=Example" it returns "Root CA". If none of the three tags is
                // present, the whole formatted name is returned.
                if(tmp.ToUpper().IndexOf("CN=")>-1)
				{
                    string tmp2 = tmp.Substring(tmp.ToUpper().IndexOf("CN=")+3);
					tmp=((tmp2.ToUpper().IndexOf(",")>-1)?tmp2.Substring(0, tmp2.ToUpper().IndexOf(",")).Trim():tmp2.Trim());
				}
				else if(tmp.ToUpper().IndexOf("OU=")>-1)
				{
                    string tmp2 = tmp.Substring(tmp.ToUpper().IndexOf("OU=")+3);
                    tmp=((tmp2.ToUpper().IndexOf(",")>-1)?tmp2.Substring(0, tmp2.ToUpper().IndexOf(",")).Trim():tmp2.Trim());
				}
				else if(tmp.ToUpper().IndexOf("O=")>-1)
				{
                    string tmp2 = tmp.Substring(tmp.ToUpper().IndexOf("O=")+2);
                    tmp=((tmp2.ToUpper().IndexOf(",")>-1)?tmp2.Substring(0, tmp2.ToUpper().IndexOf(",")).Trim():tmp2.Trim());
				}
				return tmp; 
			}
		}

		/// <summary>
		/// Retrieves the X.500 distinguished name of the entity that signed and issued this CRL.
		/// </summary>
		public X500CertificateName Issuer
		{
			get 
			{
				byte[] rawResult = new byte[crlInfo.Issuer.cbData];
				Marshal.Copy(crlInfo.Issuer.pbData,rawResult,0,crlInfo.Issuer.cbData);
				return new X500CertificateName(new X500DistinguishedName(rawResult));
			}
		}

		/// <summary>
		/// Retrieves the thisUpdate time of this CRL.
		/// </summary>
		public DateTime ThisUpdate
		{
			get 
			{
				// The low part is cast to UInt32 so it is added without sign extension; a low word
				// of 0xFFFFFFFF adds 4294967295 instead of subtracting 1.
				long date = ((((long)crlInfo.ThisUpdate.dwHighDateTime)<< 32) + (UInt32) crlInfo.ThisUpdate.dwLowDateTime);
				return (DateTime.FromFileTimeUtc(date));
			}
		}

		/// <summary>
		/// Retrieves the nextUpdate time of this CRL.
		/// </summary>
		public DateTime NextUpdate
		{
			get 
			{
				long date = ((((long)crlInfo.NextUpdate.dwHighDateTime)<< 32) + (UInt32) crlInfo.NextUpdate.dwLowDateTime);
				return DateTime.FromFileTimeUtc(date);
			}
		}
		public int Number
		{
			get
			{
				int idcrl=0;
				// Relies on the cached extensions, so it throws after Reset or on an instance made
				// by the parameterless constructor.
				foreach(X509Extension ext in Extensions)
				{
					if(ext.Oid.Value=="2.5.29.20")
					{
						idcrl=(int)ASNProcessor.IntegerDecode(ext.RawData);
						break;
					}
				}
				return idcrl;
			}
		}
		/// <summary>
		/// Copies each native CERT_EXTENSION into an X509Extension whose value bytes are copied
		/// into a managed array.
		/// </summary>
		private X509ExtensionCollection GetExtensions()
		{
			X509ExtensionCollection list = new X509ExtensionCollection();
			int dwPtr = Marshal.SizeOf(typeof(CRL.CERT_EXTENSION));
			IntPtr ptr =crlInfo.rgExtension;
			System.Type type = typeof(CRL.CERT_EXTENSION);

			// cExtension is unsigned, so the int counter is compared after conversion; zero
			// extensions yields an empty collection.
			for (int ix = 0; ix < crlInfo.cExtension; ix++) 
			{
				CRL.CERT_EXTENSION X509Ext = (CRL.CERT_EXTENSION) Marshal.PtrToStructure(ptr,type);
				
				byte[] extRawData=new byte[X509Ext.Value.cbData];
				Marshal.Copy(X509Ext.Value.pbData,extRawData,0,X509Ext.Value.cbData);
                X509Extension extHelper = new X509Extension(X509Ext.pszObjId,extRawData,X509Ext.fCritical);
				list.Add(extHelper);
				// Advances by the managed struct size, which must equal the native element size
				// for the walk to stay aligned.
				ptr = new IntPtr(ptr.ToInt64()+dwPtr);
			}
			return list;
		}
		public X509ExtensionCollection Extensions
		{
			get
			{
				return extensions;
			}
		}
		/// <summary>
		/// Wraps each native CRL_ENTRY pointer in an X509CRLEntry; the entries keep pointing into
		/// the context's memory.
		/// </summary>
		private X509CRLEntryCollection GetEntries()
		{
			X509CRLEntryCollection list = new X509CRLEntryCollection();
			IntPtr ptr =crlInfo.rgCRLEntry;
			// The stride is the native CRL_ENTRY size per platform: 24 + 2×8 = 40 bytes on 64-bit,
			// 16 + 2×4 = 24 bytes on 32-bit, including the padding after the 4-byte counts.
			int dwPtr = (IntPtr.Size == 8? 24 + (IntPtr.Size * 2) : 16 + (IntPtr.Size * 2));
			for (int ix = 0; ix < crlInfo.cCRLEntry; ix++) 
			{
				list.Add(new X509CRLEntry(ptr));
				ptr = new IntPtr(ptr.ToInt64()+dwPtr);
			}
			return list;
		}

		public X509CRLEntryCollection Entries
		{
			get
			{
				return entries;
			}
		}

		#endregion Public Properties

		#region Private Static Methods

		/// <summary>
		/// Compares issuer names as raw DER bytes, so names equal only when length and every byte
		/// match, with no normalization of case, spacing or encoding.
		/// </summary>
		static bool CrlIssuerCertificateNameEquals(CRL crl, X500DistinguishedName name)
		{
			// crl.Issuer rebuilds a name object from native memory on each access, including
			// inside the loop below.
			bool equals = (crl.Issuer.RawData.Length == name.RawData.Length);
			if (equals)
			{
				for (int i = 0; i < name.RawData.Length; i++)
				{
					equals = (crl.Issuer.RawData[i] == name.RawData[i]);
					if (!equals)
					{
						break;
					}
				}
			}
			return equals;
		}

		#endregion Private Static Methods

		#region Public Methods

		/// <summary>
		/// Clears the handle, context and cached data held by this object.
		/// </summary>
		public void Reset()
		{
			// Only clears the fields; the native context is not released here, and later calls
			// that need the handle throw or read empty structs.
			this.ptrCrlContext =IntPtr.Zero;
			this.crlContext=new CRL_CONTEXT();
			this.crlInfo=new CRL_INFO();
			this.entries=null;
			this.extensions=null;
		}

        /// <summary>
        /// True only when NextUpdate is strictly later than date; ThisUpdate is not checked. The
        /// comparison uses ticks only, so a local time is compared as if it were UTC.
        /// </summary>
        public bool Valid(DateTime date)
        {
            bool valid = (NextUpdate > date);
            return (valid);
        }

		/// <summary>
		/// Indicates if this CRL was issued and signed by the given certificate.
		/// </summary>
		public bool IssuedBy(X509Certificate2 certificate)
		{
			// Starts as true so that a missing key identifier on either side does not rule the
			// certificate out; the signature check below then decides.
			bool issuedBy=true;

			byte[] crlKeyIdentifier=null;
			byte[] certKeyIdentifier=null;
			foreach(X509Extension crlExt in this.Extensions)
			{
				if(crlExt.Oid.Value.Equals("2.5.29.35"))
				{
					MemoryStream ms = new MemoryStream();
					ms.Write(crlExt.RawData,0,crlExt.RawData.Length);
					ms.Position=0;

					Int64 dataLength=0;
					Int32 lengthNumBytes=0;
					byte tmpByte=0;

					tmpByte=(byte)ms.ReadByte();
					if(tmpByte==0x30)
					{
						lengthNumBytes=ASNProcessor.DataLengthDecode(ms, ref dataLength);
					}

					// 0x80 is the context-specific tag [0] for the key identifier; the element is
					// re-read whole and passed to OctetStringDecode to get the identifier bytes.
					tmpByte=(byte)ms.ReadByte();
					if(tmpByte==0x80)
					{
						lengthNumBytes=ASNProcessor.DataLengthDecode(ms, ref dataLength);
						crlKeyIdentifier=new byte[lengthNumBytes+dataLength+1];
						ms.Position=ms.Position-dataLength-1;
						ms.Read(crlKeyIdentifier,0,crlKeyIdentifier.Length);
						crlKeyIdentifier=ASNProcessor.OctetStringDecode(crlKeyIdentifier);
					}

					ms.Close();			
					break;
				}
			}
			foreach(X509Extension certExt in certificate.Extensions)
			{
				if(certExt.Oid.Value.Equals("2.5.29.14"))
				{
					certKeyIdentifier=ASNProcessor.OctetStringDecode(certExt.RawData);
					break;
				}
			}

			// Identifiers of different length, or with any differing byte, set issuedBy to false
			// and skip the signature check.
			if((crlKeyIdentifier!=null)&&(certKeyIdentifier!=null))
			{
				issuedBy=(crlKeyIdentifier.Length==certKeyIdentifier.Length);
				if(issuedBy)
				{
					for(int i=0;i<crlKeyIdentifier.Length;i++)
					{
						issuedBy=(crlKeyIdentifier[i]==certKeyIdentifier[i]);
						if(!issuedBy)
						{
							break;
						}
					}
				}
			}
			
			// The signature is verified only after the key identifiers match or are missing.
			if(issuedBy)
			{
				string hash=string.Empty;
				string tmpOid = string.Empty;

				byte[] crlContent=GetCRLContent(this.RawData);
				byte[] crlSignature= GetCRLSignature(this.RawData, ref tmpOid);

				// Only SHA-1 with RSA is accepted; any other algorithm, or a failed OID parse,
				// throws CryptographicException to the caller.
				if(tmpOid.Equals("1.2.840.113549.1.1.5"))
				{
					hash="SHA1";
				}
				else
				{
					throw new CryptographicException();
				}

				// The SHA-1 hash of the to-be-signed bytes is checked against the signature with
				// the certificate's RSA public key, in PKCS #1 format.
				RSAPKCS1SignatureDeformatter verifier=new RSAPKCS1SignatureDeformatter();
				verifier.SetKey(certificate.PublicKey.Key);
				verifier.SetHashAlgorithm(hash);
				SHA1 sha1 = SHA1.Create();
				byte[] crlHash=sha1.ComputeHash(crlContent);

				issuedBy= verifier.VerifySignature(crlHash,crlSignature);
			}
            return (issuedBy);
		}

		/// <summary>
		/// Adds the context to the named store, replacing an existing matching CRL; returns the
		/// native result, or false on any exception, for example when the store does not exist or
		/// cannot be opened for writing.
		/// </summary>
		public bool Install(StoreName storeName, StoreLocation storeLocation)
		{
			// Replace-existing means a CRL already present is overwritten rather than causing a
			// failure.
			uint dwAddDisposition=(uint)X509AddDisposition.X509AdditionReplaceExisting;
			bool installed=true;
			try
			{
				X509Store store = new X509Store(storeName, storeLocation);
				store.Open(OpenFlags.ReadWrite|OpenFlags.OpenExistingOnly);
				
				IntPtr ptrStore = IntPtr.Zero;

				// ptrCrlContext must be a live context; after Reset it is zero.
				installed=CertAddCRLContextToStore(store.StoreHandle, ptrCrlContext, dwAddDisposition, ref ptrStore);
				store.Close();
			}
			catch
			{
				installed=false;
			}
			return installed;
		}


		/// <summary>
		/// The caller owns the store: it must already be open for writing, and it is not closed
		/// here.
		/// </summary>
		public bool Install(X509Store store)
		{
			uint dwAddDisposition=(uint)X509AddDisposition.X509AdditionReplaceExisting;
			bool installed=true;
			try
			{
				IntPtr ptrStore = IntPtr.Zero;
				installed=CertAddCRLContextToStore(store.StoreHandle, ptrCrlContext, dwAddDisposition, ref ptrStore);
			}
			catch
			{
				installed=false;
			}
			return installed;
		}

		#endregion Public Methods

		#region Public Static Methods

		/// <summary>
		/// Gets any CRL matching FindBy.TryToFindByKeyIdentifier and FindBy.TryToFindBySerial criteria on the specified system certificate store.
		/// </summary>
		public static CRLCollection FindInStore(
			StoreName storeName, 
			StoreLocation storeLocation,
			X509Certificate2 subject,
			X509CRLFindBy findBy)
		{
			uint dwCertEncodingType=0;
			// Signature mode adds the TryToFindBySerial flag; every other mode searches with no
			// flags.
			uint dwFindFlags=(uint)((findBy==X509CRLFindBy.Signature)?CRLFindFlags.TryToFindBySerial:CRLFindFlags.None);
			// no issuer certificate is given for an issued-for search: every CRL, kept below by the subject's issuer name
			uint dwFindType=(uint)(CRLFindTypes.CRL_FIND_ANY);

			CRLCollection matches = new CRLCollection();
			try
			{
				// Opened read-only with OpenExistingOnly, so a missing store throws and yields an
				// empty result.
				X509Store store=new X509Store(storeName,storeLocation);
				store.Open(OpenFlags.OpenExistingOnly);
			
				CRL_FIND_ISSUED_FOR_PARA pFindPara=new CRL_FIND_ISSUED_FOR_PARA();
				pFindPara.pSubjectCert=subject.Handle;
			
				IntPtr pCrl=CertFindCRLInStore(store.StoreHandle,dwCertEncodingType,dwFindFlags,dwFindType,ref pFindPara,IntPtr.Zero);
			
				while(pCrl!=IntPtr.Zero)
				{
					// The found pointer is duplicated before wrapping, because passing pCrl as the
					// previous context on the next call releases that reference.
					CRL x509Crl=new CRL(CertDuplicateCRLContext(pCrl));
					// Keeps a CRL only when its issuer name equals the subject certificate's
					// issuer name and IssuedBy(subject) returns false.
					if(CrlIssuerCertificateNameEquals(x509Crl,subject.IssuerName))
					{
						if(!x509Crl.IssuedBy(subject))
						{
							matches.Add(x509Crl);
						}
					}
					pCrl=CertFindCRLInStore(store.StoreHandle,dwCertEncodingType,dwFindFlags,dwFindType,ref pFindPara,pCrl);
				} 
				store.Close();
			}
			catch
			{
				// Any failure, including a CryptographicException from IssuedBy, discards earlier
				// matches and returns an empty collection.
				matches=new CRLCollection();
			}
			return matches;
		}


		/// <summary>
		/// Gets any CRL matching issuer and subject x509 certificate criteria on the specified system certificate store.
		/// </summary>
		public static CRLCollection FindInStore(
			StoreName storeName, 
			StoreLocation storeLocation, 
			X509Certificate2 issuer,
			X509Certificate2 subject)
		{
			uint dwCertEncodingType=0;
			// Returns CRLs that the store reports as issued by issuer for subject; unlike the
			// findBy overload, a failure returns null rather than an empty collection.
			uint dwFindFlags=(uint)CRLFindFlags.TryToFindBySerial;
			uint dwFindType=(uint)(CRLFindTypes.CRL_FIND_ISSUED_FOR);

			CRLCollection matches = new CRLCollection();
			try
			{
				X509Store store=new X509Store(storeName,storeLocation);
				store.Open(OpenFlags.OpenExistingOnly);
			
				CRL_FIND_ISSUED_FOR_PARA pFindPara=new CRL_FIND_ISSUED_FOR_PARA();
				pFindPara.pIssuerCert=issuer.Handle;
				pFindPara.pSubjectCert=subject.Handle;
			
				IntPtr pCrl=CertFindCRLInStore(store.StoreHandle,dwCertEncodingType,dwFindFlags,dwFindType,ref pFindPara,IntPtr.Zero);
			
				while(pCrl!=IntPtr.Zero)
				{
					CRL x509Crl=new CRL(CertDuplicateCRLContext(pCrl));
					matches.Add(x509Crl);
					pCrl=CertFindCRLInStore(store.StoreHandle,dwCertEncodingType,dwFindFlags,dwFindType,ref pFindPara,pCrl);
				} 
				store.Close();
			}
			catch
			{
				// Callers must check for null here, since this overload returns null on failure.
				matches=null;
			}
			return matches;
		}

        /// <summary>
        /// Returns every CRL in an already open store whose issuer matches the given certificate;
        /// the store stays open, and any failure returns an empty collection.
        /// </summary>
        public static CRLCollection FindInStore(X509Store store, X509Certificate2 issuer)
        {
            uint dwCertEncodingType = 0;
            uint dwFindFlags = (uint)CRLFindFlags.TryToFindBySerial;
            uint dwFindType = (uint)CRLFindTypes.CRL_FIND_ISSUED_BY;

            CRLCollection matches = new CRLCollection();
            try
            {
                IntPtr pPrevCrlContext = IntPtr.Zero;
                // For ISSUED_BY the find parameter is the issuer's certificate context handle
                // itself, so the IntPtr overload is used.
                IntPtr pCrl = CertFindCRLInStore(store.StoreHandle, //hCertStore
                                                    dwCertEncodingType,
                                                    dwFindFlags, //dwFindFlags
                                                    dwFindType, //dwFindType
                                                    issuer.Handle, //pvFindPara
                                                    pPrevCrlContext
                                                    );
                while (pCrl != IntPtr.Zero)
                {
                    CRL x509Crl = new CRL(CertDuplicateCRLContext(pCrl));
                    matches.Add(x509Crl);
                    // Passing the current context back as the previous one lets the next call
                    // continue the enumeration and release it.
                    pPrevCrlContext = pCrl;
                    pCrl = CertFindCRLInStore(store.StoreHandle, //hCertStore
                                                dwCertEncodingType,
                                                dwFindFlags, //dwFindFlags
                                                dwFindType, //dwFindType
                                                issuer.Handle, //pvFindPara
                                                pPrevCrlContext
                                                );
                }
            }
            catch
            {
                matches = new CRLCollection();
            }
            return (matches);
        }

		/// <summary>
		/// Gets any CRL matching issuer and subject x509 certificate criteria on the specified system certificate store.
		/// </summary>
		public static CRLCollection FindInStore(X509Store store, X509Certificate2 issuer,X509Certificate2 subject)
		{
			// Same search as the store-name overload but on a caller-owned open store, which is
			// not closed; on failure it returns null.
			uint dwCertEncodingType=0;
			uint dwFindFlags=(uint)CRLFindFlags.TryToFindBySerial;
			uint dwFindType=(uint)(CRLFindTypes.CRL_FIND_ISSUED_FOR);

			CRLCollection matches = new CRLCollection();
			try
			{
				CRL_FIND_ISSUED_FOR_PARA pFindPara=new CRL_FIND_ISSUED_FOR_PARA();
				pFindPara.pIssuerCert=issuer.Handle;
				pFindPara.pSubjectCert=subject.Handle;
			
				IntPtr pCrl=CertFindCRLInStore(store.StoreHandle,dwCertEncodingType,dwFindFlags,dwFindType,ref pFindPara,IntPtr.Zero);
			
				while(pCrl!=IntPtr.Zero)
				{
					CRL x509Crl=new CRL(CertDuplicateCRLContext(pCrl));
					matches.Add(x509Crl);
					pCrl=CertFindCRLInStore(store.StoreHandle,dwCertEncodingType,dwFindFlags,dwFindType,ref pFindPara,pCrl);
				} 
			}
			catch
			{
				matches=null;
			}
			return matches;
		}


		/// <summary>
		/// Gets any CRL matching issuer x509 certificate criteria in the given collection.
		/// </summary>
		public static CRLCollection FindInExtraStore(
			CRLCollection store, 
			X509Certificate2 issuer, 
			X509CRLFindBy findBy)
		{
			// Filters an in-memory collection without touching any system store.
			CRLCollection matches = new CRLCollection();
			try
			{
				foreach(CRL crl in store)
				{
					// Signature mode keeps CRLs that IssuedBy accepts for issuer.
					if(findBy==X509CRLFindBy.Signature)
					{
						if(crl.IssuedBy(issuer))
						{
							matches.Add(crl);
						}
					}
					else
					{
						// Other modes keep CRLs whose issuer DER equals the certificate's subject
						// name and for which IssuedBy returns false.
						if(CrlIssuerCertificateNameEquals(crl,issuer.SubjectName))
						{
							if(!crl.IssuedBy(issuer))
							{
								matches.Add(crl);
							}
						}
					}
				}
			}
			catch
			{
				// A single exception, such as a non-SHA-1 CRL making IssuedBy throw, empties the
				// whole result.
				matches=new CRLCollection();
			}
			return matches;
		}

		#endregion Public Static Methods

		#region Revocation

		/// <summary>
		/// Gets the entry of this CRL that revokes the given certificate, or null if it is not revoked.
		/// </summary>
		public X509CRLEntry X509CertificateRevoked(X509Certificate2 certificate)
		{
			X509CRLEntry entry=null;
			// Throws when there is no context, for example after Reset or on an instance from the
			// parameterless constructor.
			if(ptrCrlContext == IntPtr.Zero)
			{
				throw new System.InvalidOperationException();
			}
			IntPtr ptrEntry=IntPtr.Zero;
			// The call can succeed and still leave ptrEntry zero when the certificate is not
			// listed, so both conditions are required.
			if(CertFindCertificateInCRL(certificate.Handle, ptrCrlContext, 0, IntPtr.Zero, ref ptrEntry) && ptrEntry!=IntPtr.Zero)
			{
				// The entry wraps memory owned by this CRL's context and is valid only while that
				// context is alive.
				entry=new X509CRLEntry(ptrEntry);
			}
			return entry;
		}

		#endregion Revocation

		#region Parameters

		#region Field and Properties (IntPtr)

		/// <summary>
		/// Native context pointer that the class holds without releasing it; if it is freed
		/// elsewhere, crlContext, crlInfo, entries and RawData all refer to released memory.
		/// </summary>
		IntPtr ptrCrlContext=IntPtr.Zero;
		public IntPtr Handle
		{
			get
			{
				return ptrCrlContext;
			}
		}
		#endregion Field and Properties (IntPtr)
		#region Field and Properties (CRL_CONTEXT)
		/// <summary>
		/// Managed copy of the context struct, taken once at construction; its pointers are not
		/// refreshed.
		/// </summary>
		CRL_CONTEXT crlContext;
		public CRL_CONTEXT Context
		{
			get
			{
				return crlContext;
			}
		}
		#endregion Field and Properties (CRL_CONTEXT)
		#region Field and Properties (CRL_INFO)
		/// <summary>
		/// Managed copy of CRL_INFO read from crlContext.pCrlInfo; GetExtensions and GetEntries
		/// depend on it being set first.
		/// </summary>
		CRL_INFO crlInfo;
		public CRL_INFO Info
		{
			get
			{
				return crlInfo;
			}
		}
		#endregion Field and Properties (CRL_INFO)
		#region Field and Properties (X509CRLEntryCollection)

		/// <summary>
		/// Built once by GetEntries at construction and set to null by Reset.
		/// </summary>
		X509CRLEntryCollection entries;

		#endregion Field and Properties (X509CRLEntryCollection)
		#region Field and Properties (X509ExtensionInfoCollection)

		/// <summary>
		/// Built once by GetExtensions at construction and set to null by Reset.
		/// </summary>
		X509ExtensionCollection extensions;

		#endregion Field and Properties (X509ExtensionInfoCollection)
		#endregion Parameters
		#region Public Methods and Properties

		/// <summary>
		/// Returns a fresh copy of the full DER encoding on each call; IssuedBy parses these bytes
		/// for the content and signature.
		/// </summary>
		public byte[] RawData
		{
			get 
			{ 
				byte[] rawResult = new byte[crlContext.cbCrlEncoded];
				Marshal.Copy(crlContext.pbCrlEncoded,rawResult,0,(int)crlContext.cbCrlEncoded);
				return rawResult;
			}
		}

		/// <summary>
		/// SHA-1 over the complete DER encoding, not only over the signed content.
		/// </summary>
		public byte[] GetCrlHash()
		{
			SHA1 sha1 = SHA1.Create();
			return sha1.ComputeHash(this.RawData); 
		}

		/// <summary>
		/// Formats the hash as lowercase two-digit hex pairs separated by single spaces; bytes 0x0A
		/// and 0xFF give "0a ff".
		/// </summary>
		public string GetCrlHashString()
		{
			string hashString = string.Empty;
			foreach (byte b in GetCrlHash())
			{
				// Each step prepends a space, so the first pair starts with one; the final Trim
				// removes it.
				hashString = String.Format("{0} {1:x2}", hashString, b);
			}
			return hashString.Trim();
		}
		/// <summary>
		/// Same string as GetCrlHashString, computed anew on each access.
		/// </summary>
		public string Thumbprint
		{
			get
			{
				return (GetCrlHashString());
			}
		}
		/// <summary>
		/// Names the hash algorithm that Thumbprint uses, as a fixed string.
		/// </summary>
		public string ThumbprintInfo
		{
			get
			{
				return "sha1";
			}
		}
		#endregion Public Methods and Properties
	}
}
