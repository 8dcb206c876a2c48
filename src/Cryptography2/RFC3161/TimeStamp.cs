namespace Cryptography2.RFC3161
{
	using System;
	using System.IO;
	using System.Net;
	using System.Windows.Forms;
	using System.Security.Cryptography;
	using System.Security.Cryptography.Pkcs;
	using System.Security.Cryptography.X509Certificates;
	using Cryptography2.ASN;
	using Cryptography2.PKCS7;

	public class TimeStamp
	{
		public struct Accuracy
		{
			public int seconds;
			public int millis;
			public int micros;
		}

		public struct MessageImprint
		{
			public string pszObjId;
			public byte[] hashedMessage;
		}

		public struct PkiStatusInfo
		{
			public PkiStatus status;
			public string statusString;
			public PkiFailureInfo failInfo;
		}

		public struct TSTInfo
		{
			public int version;
			public string policy;
			public MessageImprint messageImprint;
			public byte[] serialNumber;
			public DateTime genTime;
			public Accuracy accuracy;
			public bool ordering;
			public long nonce;
			public string tsa;
			public X509Extension extensions;
		}

		private struct TimeStampReq
		{
			public int version;
			public MessageImprint messageImprint;
			public string policy;
			public long nonce;
			public bool certReq;
			public X509Extension[] extensions;
		}

		public struct TimeStampResp
		{
			public byte[] rawData;
			public PkiStatusInfo status;
			public SignedCms timeStampToken;
			public TSTInfo tstInfo;
		}

		private TimeStampReq request;
		private byte[] encodedRequest;
		private SignedCms signedRequest;

		public byte[] EncodedRequest
		{
			get
			{
				return encodedRequest;
			}
		}

		public SignedCms SignedRequest
		{
			get
			{
				return signedRequest;
			}
		}

		private TimeStampResp response;

		public TimeStampResp Response
		{
			get
			{
				return response;
			}
		}

		private X509Certificate2 x509Tsa;

		public X509Certificate2 X509Tsa
		{
			get
			{
				return x509Tsa;
			}
		}

		public TimeStamp(string pszObjId, byte[] hashedMessage, string policy, bool certReq)
		{
			CreateRequest(pszObjId, hashedMessage, policy, certReq);
			this.EncodeRequest();
		}

		public TimeStamp(string pszObjId, byte[] hashedMessage, string policy, long nonce, bool certReq)
		{
			CreateRequest(pszObjId, hashedMessage, policy, nonce, certReq);
			this.EncodeRequest();
		}

		public TimeStamp(byte[] data)
		{
			response.rawData = data;
			if(!this.ParseTimeStampResp())
			{
				response.rawData = null;
			}		
		}

		public TimeStamp(SignedCms data)
		{
			try
			{
				response.timeStampToken = data;
				if(!this.ParseTstInfo())
				{
					response.timeStampToken = null;
				}
			}
			catch
			{
				response.timeStampToken = null;
			}
		}

		public TimeStamp()
		{

		}

		#region Request generation

		private byte[] EncodeMessageImprint(string pszObjId, byte[] hashedMessage)
		{
			// HashAlorithm + HashedMessage
			MemoryStream ms = new MemoryStream();
			ms.WriteByte(0x30);		// MessageImprint Seq
			ms.WriteByte(0x00);             //  |

			ms.WriteByte(0x30);		// AlgoritmIdentifier Seq
			ms.WriteByte(0x00);             //  |
		
			foreach(byte b in ASNProcessor.OidEncode(pszObjId))			// MessageImprint value
			{
				ms.WriteByte(b);                         //  +/
			}

			foreach(byte b in ASNProcessor.NullEncode())		// NULL OID
			{
				ms.WriteByte(b);                        
			}
		

			byte nLen = (byte)(ms.Length - 4);

			foreach(byte b in ASNProcessor.OctetStringEncode(hashedMessage))	// HashedMessage
			{
				ms.WriteByte(b);									//  +/
			}
			byte[] HashedMessageImprint = new byte[ms.Length];

			ms.Position = 0;
			ms.Read(HashedMessageImprint, 0, HashedMessageImprint.Length);

			HashedMessageImprint[3] = nLen;
			HashedMessageImprint[1] = (byte)(HashedMessageImprint.Length - 2);

			ms.Close();

			return HashedMessageImprint;
		}					

		/// <summary>
		/// This method should be called each time a TimeStampReq is required
		/// </summary>
		private void EncodeRequest()
		{
			try
			{
				MemoryStream ms = new MemoryStream();
				ms.WriteByte(0x30);			// TimeStampReq base SEQ
				ms.WriteByte(0x00);					//	|

				foreach(byte b in ASNProcessor.IntegerEncode(request.version))	// TimeStampReq.version
				{
					ms.WriteByte(b);                        //  +/
				}

				if(request.messageImprint.hashedMessage != null && request.messageImprint.pszObjId != string.Empty)	// TimeStampReq.messageImprint
				{
					foreach(byte b in this.EncodeMessageImprint(request.messageImprint.pszObjId, request.messageImprint.hashedMessage))	
					{
						ms.WriteByte(b);                        //  +/
					}
				}
				else
				{
					throw new Exception();
				}

				if(request.policy != string.Empty)
				{
					foreach(byte b in ASNProcessor.OidEncode(request.policy))
					{
						ms.WriteByte(b);									//  +/
					}
				}

				if(request.nonce > -1)
				{
					foreach(byte b in ASNProcessor.IntegerEncode(request.nonce))
					{
						ms.WriteByte(b);                        //  +/
					}
				}

				foreach(byte b in ASNProcessor.BoolEncode(request.certReq))
				{
					ms.WriteByte(b);
				}

				this.encodedRequest = new byte[ms.Length];

				ms.Position = 0;
				ms.Read(encodedRequest, 0, encodedRequest.Length);
				encodedRequest[1] = (byte)(encodedRequest.Length - 2);
				
				ms.Close();
			}
			catch(Exception)
			{
				encodedRequest = null;
			}
		}

		private void CreateRequest(string pszObjId, byte[] hashedMessage, string policy, bool certReq)
		{
			request.version = 1; 

			request.messageImprint.pszObjId = pszObjId;
			request.messageImprint.hashedMessage = hashedMessage;
			request.policy = policy; 
			request.nonce = -1;			// Not used
			request.certReq = certReq;

			request.extensions = null;						// Currently not used in this implementation
		}

		private void CreateRequest(string pszObjId, byte[] hashedMessage, string policy, long nonce, bool certReq)
		{
			request.version = 1; 

			request.messageImprint.pszObjId = pszObjId;
			request.messageImprint.hashedMessage = hashedMessage;
			request.policy = policy; 
			request.nonce = nonce;
			request.certReq = certReq;

			request.extensions = null;						// Currently not used in this implementation
		}	

		#endregion	

		/// <summary>
		/// Signs an unsigned request with a cert.
		/// Sets the signedRequest field if successful
		/// </summary>
		/// <param name="x509">X509 Certificate to be used for signing the request</param>
		/// <param name="hashAlgorithmOid">Oid of the hashAlgorithm</param>
		/// <returns>true if successful, false otherwise</returns>
		public bool SignRequest(X509Certificate2 x509, string hashAlgorithmOid)
		{
			return Cryptography2.PKCS7.PKCS7.Sign(x509, this.encodedRequest, hashAlgorithmOid, ref signedRequest);			
		}

		/// <summary>
		/// Method used to get a TimeStampResp from the TSA
		/// </summary>
		/// <param name="url">Url of the TSA</param>
		/// <param name="proxy">Proxy settings, null to not use proxy</param>
		/// <returns>true if successful, false otherwise</returns>
		public bool GetResponse(string url, WebProxy proxy)
		{
			try
			{
				Uri uri = new Uri(url);
				HttpWebRequest webrq = (HttpWebRequest)WebRequest.Create(uri);
				webrq.ServicePoint.Expect100Continue = false;

				webrq.Accept = "application/timestamp-reply";
				webrq.Proxy = proxy;
				webrq.Method = "POST";
				webrq.ContentType = "application/timestamp-query";
				webrq.ContentLength = signedRequest == null ? this.encodedRequest.Length : this.signedRequest.Encode().Length;

				Stream stm = webrq.GetRequestStream();
				if(signedRequest != null)
				{
					stm.Write(signedRequest.Encode(), 0, signedRequest.Encode().Length);
				}
				else
				{
					stm.Write(this.encodedRequest, 0, this.encodedRequest.Length);
				}
				stm.Close();

				WebResponse webrp = webrq.GetResponse();
				stm = new BufferedStream(webrp.GetResponseStream());

				byte[] Data = null;
				if(webrp.ContentLength < 1)
				{
					Data = new byte[1000];
				}
				else
				{
					Data = new byte[webrp.ContentLength];
				}

				BufferedStream  responseBuffer = new BufferedStream(new MemoryStream());

				int nRead = 0;
				while((nRead = stm.Read(Data,0, Data.Length)) > 0)
				{
					responseBuffer.Write(Data,0, nRead);
				}
	
				response.rawData = new byte[responseBuffer.Length];
				responseBuffer.Position = 0;
				responseBuffer.Read(response.rawData, 0, response.rawData.Length);
				stm.Close();
				responseBuffer.Close();

				webrp.Close();

				return true;
			}
			catch(Exception ev)
			{
				MessageBox.Show(ev.Message, "WebException handler", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
		}

		#region TimeStampResp parsing

		private PkiStatus GetPkiStatus(int value)
		{
			PkiStatus status = PkiStatus.Granted;
			switch(value)
			{
				case 0:
					status = PkiStatus.Granted;
					break;
				case 1:
					status = PkiStatus.GrantedWithMods;
					break;
				case 2:
					status = PkiStatus.Rejection;
					break;
				case 3:
					status = PkiStatus.Waiting;
					break;
				case 4:
					status = PkiStatus.RevocationWarning;
					break;
				case 5:
					status = PkiStatus.RevocationNotification;
					break;
			}
			return status;
		}

		private PkiFailureInfo GetPkiFailureInfo(int value)
		{
			PkiFailureInfo pfinfo = PkiFailureInfo.Undefined;
			switch(value)
			{
				case 0:
					pfinfo = PkiFailureInfo.BadAlg;
					break;
				case 2:
					pfinfo = PkiFailureInfo.BadRequest;
					break;
				case 5:
					pfinfo = PkiFailureInfo.BadDataFormat;
					break;
				case 14:
					pfinfo = PkiFailureInfo.TimeNotAvailable;
					break;
				case 15:
					pfinfo = PkiFailureInfo.UnacceptedPolicy;
					break;
				case 16:
					pfinfo = PkiFailureInfo.UnacceptedExtension;
					break;
				case 17:
					pfinfo = PkiFailureInfo.AddInfoNotAvailable;
					break;
				case 25:
					pfinfo = PkiFailureInfo.SystemFailure;
					break;
				default:
					pfinfo = PkiFailureInfo.Undefined;
					break;
			}
			return pfinfo;
		}

		private bool ParseTstInfo()
		{
			bool nIsValid = true;
			try
			{
				response.tstInfo.nonce = -1;
				response.tstInfo.accuracy.seconds = -1;
				response.tstInfo.accuracy.millis = -1;
				response.tstInfo.accuracy.micros = -1;

				byte[] tstInfoData = null;
				if(Cryptography2.PKCS7.PKCS7.Verify(response.timeStampToken, ref tstInfoData, ref this.x509Tsa, ref nIsValid))
				{
					MemoryStream ms = new MemoryStream();			// get TSTInfo data
					ms.Write(tstInfoData, 0, tstInfoData.Length);
					ms.Position = 0;

					long nsize = 0;
					int nBase = 0;

					byte[] newTstInfo = null;

					byte b = (byte)ms.ReadByte();			// sequence header might contain an Octet String to be encapsulated without the sequence

					if(b == 0x04)
					{
						nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get size of octet string header
						newTstInfo = new byte[nBase + nsize + 1];
						ms.Position -= nsize +1;										// go to data start
						ms.Read(newTstInfo, 0, newTstInfo.Length);								// read full object
						newTstInfo = ASNProcessor.OctetStringDecode(newTstInfo);
						ms.Flush();
						ms.Close();
						ms = new MemoryStream();
						ms.Write(newTstInfo, 0, newTstInfo.Length);
						ms.Position = 0;
						b = (byte)ms.ReadByte();
					}

					nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);
					b = (byte)ms.ReadByte();

					if(b == 0x02)			// INTEGER
					{
						nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get size of version header
						newTstInfo = new byte[nBase + nsize + 1];
						ms.Position -= nsize +1;										// go to data start
						ms.Read(newTstInfo, 0, newTstInfo.Length);								// read full object
						response.tstInfo.version = (int)ASNProcessor.IntegerDecode(newTstInfo);	// decode version integer
						b = (byte)ms.ReadByte();
					}

					if(b == 0x06)			// OBJECT IDENTIFIER
					{
						nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get size of oid for policy header
						newTstInfo = new byte[nBase + nsize + 1];
						ms.Position -= nsize +1;										// go to data start
						ms.Read(newTstInfo, 0, newTstInfo.Length);								// read full policy sequence
						response.tstInfo.policy = ASNProcessor.OidDecode(newTstInfo);	// decode policy oid
						b = (byte)ms.ReadByte();

					}

					if(b == 0x30)			// SEQUENCE
					{
						while(b == 0x30)
						{
							nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get size of messageImprint header
							b = (byte)ms.ReadByte();
						}
						if(b == 0x06)
						{
							nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get size of oid for hashAlgorithm header
							newTstInfo = new byte[nBase + nsize + 1];
							ms.Position -= nsize +1;										// go to data start
							ms.Read(newTstInfo, 0, newTstInfo.Length);								// read full hashAlgorithm sequence
							response.tstInfo.messageImprint.pszObjId = ASNProcessor.OidDecode(newTstInfo);		// decode hash algorithm oid
							b = (byte)ms.ReadByte();
						}

						if(b == 0x05)			// NULL, may or not be present
						{
							nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get size of null header

							b = (byte)ms.ReadByte();	// next element
						}

						if(b == 0x04)			// OCTET STRING
						{
							nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get size of octet string header
							newTstInfo = new byte[nBase + nsize + 1];
							ms.Position -= nsize +1;										// go to data start
							ms.Read(newTstInfo, 0, newTstInfo.Length);								// read full object
							response.tstInfo.messageImprint.hashedMessage = ASNProcessor.OctetStringDecode(newTstInfo);	// decode octet string
							b = (byte)ms.ReadByte();
						}

					}

					if(b == 0x02)
					{
						nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get size of serialNumber header
						newTstInfo = new byte[nBase + nsize + 1];
						ms.Position -= nsize +1;										// go to data start
						ms.Read(newTstInfo, 0, newTstInfo.Length);								// read full serialNumber sequence
						response.tstInfo.serialNumber = ASNProcessor.OctetStringDecode(newTstInfo);	// decode serial number

						b = (byte)ms.ReadByte();
					}

					if(b == 0x18)			// GeneralizedTime
					{
						nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get size of generalizedTime header
						newTstInfo = new byte[nBase + nsize + 1];
						ms.Position -= nsize +1;										// go to data start
						ms.Read(newTstInfo, 0, newTstInfo.Length);								// read full generalizedTime
						response.tstInfo.genTime = ASNProcessor.GeneralizedTimeDecode(newTstInfo);	// decode generalized time

						b = (byte)ms.ReadByte();
					}

					if(b == 0x30)			// accuracy
					{                      
						long pos = ms.Position;       
						int nAccuracySize = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get size of Accuracy header

						b = (byte)ms.ReadByte();
						if(b == 0x02)
						{
							nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get size of seconds header
							newTstInfo = new byte[nBase + nsize + 1];
							ms.Position -= nsize + 1;										// go to data start
							ms.Read(newTstInfo, 0, newTstInfo.Length);								// read full seconds integer
							response.tstInfo.accuracy.seconds = (int)ASNProcessor.IntegerDecode(newTstInfo);			// decode seconds

							b = (byte)ms.ReadByte();
						}

						if(b == 0x80)			// optional, indexed from 0
						{
							if(response.tstInfo.accuracy.seconds < 0)		// no seconds field
								response.tstInfo.accuracy.seconds = 0;

							nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get size of milliseconds header
							newTstInfo = new byte[nBase + nsize + 1];
							ms.Position -= nsize + 1;										// go to data start
							ms.Read(newTstInfo, 0, newTstInfo.Length);								// read full milliseconds integer
							response.tstInfo.accuracy.millis = (int)ASNProcessor.IntegerDecode(newTstInfo);			// decode milliseconds

							b = (byte)ms.ReadByte();
						}

						if(b == 0x81)
						{
							if(response.tstInfo.accuracy.seconds < 0)		// no seconds field
								response.tstInfo.accuracy.seconds = 0;

							nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get size of microseconds header
							newTstInfo = new byte[nBase + nsize + 1];
							ms.Position -= nsize + 1;										// go to data start
							ms.Read(newTstInfo, 0, newTstInfo.Length);								// read full microseconds integer
							response.tstInfo.accuracy.micros = (int)ASNProcessor.IntegerDecode(newTstInfo);			// decode microseconds

							b = (byte)ms.ReadByte();
						}

						if((pos + ms.Position) < nAccuracySize)
						{
							nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get size of milliseconds header
							newTstInfo = new byte[nBase + nsize + 1];
							ms.Position -= nsize + 1;										// go to data start
							ms.Read(newTstInfo, 0, newTstInfo.Length);								// read full milliseconds integer
							response.tstInfo.accuracy.millis = (int)ASNProcessor.IntegerDecode(newTstInfo);			// decode milliseconds

							b = (byte)ms.ReadByte();
							if((pos + ms.Position) < nAccuracySize)
							{
								nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get size of microseconds header
								newTstInfo = new byte[nBase + nsize + 1];
								ms.Position -= nsize + 1;										// go to data start
								ms.Read(newTstInfo, 0, newTstInfo.Length);								// read full microseconds integer
								response.tstInfo.accuracy.micros = (int)ASNProcessor.IntegerDecode(newTstInfo);			// decode microseconds

								b = (byte)ms.ReadByte();
							}
						}

						// assume accuracy was parsed

					}

					if((ms.Position < ms.Length) && (b == 0x01))			// BOOLEAN
					{
						nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get size of ordering header
						newTstInfo = new byte[nBase + nsize + 1];
						ms.Position -= nsize + 1;										// go to data start
						ms.Read(newTstInfo, 0, newTstInfo.Length);								// read full bool int
						response.tstInfo.ordering = ASNProcessor.BoolDecode(newTstInfo);			// decode bool

						b = (byte)ms.ReadByte();
					}

					if((ms.Position < ms.Length) && (b == 0x02))
					{
						nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get size of nonce header
						newTstInfo = new byte[nBase + nsize + 1];
						ms.Position -= nsize + 1;										// go to data start
						ms.Read(newTstInfo, 0, newTstInfo.Length);								// read full nonce int
						response.tstInfo.nonce = ASNProcessor.IntegerDecode(newTstInfo);			// decode nonce
						if(ms.Position < ms.Length)
						{
							b = (byte)ms.ReadByte();
						}
					}

					// dont support extensions for now

					response.tstInfo.tsa = string.Empty;
					response.tstInfo.extensions = null;
					return true;
				}
				else
				{
					return false;
				}
			}
			catch
			{
				return false;
			}

		}

		/// <summary>
		/// Fills the TimeStampResp struct based in the rawData contained
		/// </summary>
		private bool ParseTimeStampResp()
		{
			bool nIsValid = true;
			try
			{
				MemoryStream ms = new MemoryStream();

				// TimeStampResp SEQUENCE
				ms.Write(response.rawData, 0, response.rawData.Length);
				ms.Position = 0;

				long nsize = 0;
				int nBase = 0;
				byte[] tstResp = null;

				byte b = (byte)ms.ReadByte();			// SEQUENCE ID
				nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			//  |
				b = (byte)ms.ReadByte();	// base SEQUENCE ID
				nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get size of status header
				b = (byte)ms.ReadByte();			// TSTInfo stauts header (INTEGER, or BITSTRING)

				if(b == 0x02)			// INTEGER
				{
					nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get size of status header
					tstResp = new byte[nBase + nsize + 1];
					ms.Position -= nsize +1;										// go to data start
					ms.Read(tstResp, 0, tstResp.Length);								// read full status INTEGER
					response.status.status = this.GetPkiStatus(((int)ASNProcessor.IntegerDecode(tstResp)));
				}

				if(response.status.status != PkiStatus.Granted && response.status.status != PkiStatus.GrantedWithMods)	// error codes recived, received a status info
				{
					if(ms.Position < ms.Length)
					{
						b = (byte)ms.ReadByte();			// seq for status messages
						while(b == 0x30)			// SEQUENCE
						{
							nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);
							b = (byte)ms.ReadByte();
						}
						if(b != 0x03)		// status message test string is optional
						{
							nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get optional message info size 
							tstResp = new byte[nBase + nsize + 1];
							ms.Position -= nsize +1;										// go to data start
							ms.Read(tstResp, 0, tstResp.Length);								// read full status string
							response.status.statusString = ASNProcessor.Utf8StringDecode(tstResp);
							if(ms.Position < ms.Length)
							{
								b = (byte)ms.ReadByte();
							}
							else
							{
								return nIsValid;
							}
						}
						if(b == 0x03)			// BIT STRING
						{
							nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get FailInfo size 
							tstResp = new byte[nBase + nsize + 1];
							ms.Position -= nsize +1;										// go to data start
							ms.Read(tstResp, 0, tstResp.Length);								// read full failInfo BIT STRING
							byte[] mask = ASNProcessor.BitStringDecode(tstResp);
							response.status.failInfo = this.GetPkiFailureInfo(mask[0]);
						}
						else
						{
							response.status.failInfo = PkiFailureInfo.Undefined;
						}
					}
				}
				else	// receive a valid timeStampToken
				{
					while(b != 0x30 && ms.Position != ms.Length)		// will be seq header for timestamptoken
					{
						b = (byte)ms.ReadByte();			// next element header
						nBase = ASNProcessor.DataLengthDecode(ms, ref nsize);			// get size of element header
					}
					tstResp = new byte[nBase + nsize + 1];
					ms.Position -= nsize +1;										// go to data start
					ms.Read(tstResp, 0, tstResp.Length);								// read full timestamptoken
					this.response.timeStampToken = new SignedCms();
					this.response.timeStampToken.Decode(tstResp);			// get full timeStampToken
					nIsValid = this.ParseTstInfo();							// get tstinfo from tst
				}
            	return nIsValid;
			}
			catch
			{
				return false;
			}
		}

		#endregion

		/// <summary>
		/// Quickhand method to verify a response
		/// </summary>
		/// <returns>true if valid, false otherwise</returns>
		public bool VerifyResponse()
		{
			if(this.ParseTimeStampResp())
			{
				return this.MatchesRequest();
			}
			return false;
		}

		private bool MatchesRequest()
		{
			if(request.messageImprint.hashedMessage == null || response.timeStampToken == null)
			{
				return true;
			}
			byte[] expected = request.messageImprint.hashedMessage;
			byte[] actual = response.tstInfo.messageImprint.hashedMessage;
			if(actual == null || actual.Length != expected.Length)
			{
				return false;
			}
			for(int i = 0; i < expected.Length; i++)
			{
				if(actual[i] != expected[i])
				{
					return false;
				}
			}
			return request.nonce <= -1 || response.tstInfo.nonce == request.nonce;
		}
	}
}
