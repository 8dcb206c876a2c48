/*
 * Turns X.509 extension bytes into readable text with Polish labels, and provides a simple
 * certificate list. Extension wraps an X509Extension, and its Format method picks a formatter by
 * OID. Four OIDs get their own DER walkers: subject directory attributes, invalidity date,
 * certificate policies and qualified-certificate statements. Any other OID with a friendly name
 * goes to the platform formatter, and the rest become a hex dump. The walkers read RawData
 * directly and rely on ASNProcessor to decode OIDs, lengths, strings, times and integers.
 * CertificateCollection stores items in an ArrayList and hands that same list to its nested
 * Enumerator.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Cryptography2.Certificates;
using Cryptography2.ASN;

namespace Cryptography2.Certificates
{
	/// <summary>
	/// Extension is an implementation of the x509 extension. Additions provide 
	/// for the formating of Certificate extensions into humand readable format.
	/// </summary>
	public class Extension : X509Extension
	{
		/// <summary>
		/// Walks the attribute list by scanning for SEQUENCE tags (0x30) from offset 2, which
		/// assumes the outer SEQUENCE tag and a single length byte come first. Each attribute is
		/// read as a one-byte length, an OID TLV, then a SET whose first element is the value TLV.
		/// Example: content 06 03 55 04 0C 31 07 0C 05 ... gives a 5-byte typeArray (the OID TLV)
		/// and dataArray[8] = 5 as the value length, so valueArray is 7 bytes copied from index 7.
		/// </summary>
		private string SubjectDirectoryAttributes(bool multiLine)
		{
			// Each recognised attribute is appended with a leading newline or space, and the final
			// Trim removes the separator in front of the first entry.
			string subjectDirectoryAttributes = string.Empty;

			for(int i = 2; i < this.RawData.Length; i++)
			{
				if(this.RawData[i] == 0x30)
				{
					// Stops the scan and keeps the text built so far when the length byte or the
					// attribute body would run past RawData.
					if(i + 1 >= this.RawData.Length || i + 2 + this.RawData[i + 1] > this.RawData.Length)
						break;
					byte[] dataArray = new byte[this.RawData[i + 1]];
					for(int n = 0; n < dataArray.Length; n++)
						dataArray[n] = this.RawData[i + 2 + n];
					// Ensures that dataArray[dataArray[1] + 5], the value length read below, is in
					// range.
					if(dataArray.Length < 2 || dataArray[1] + 5 >= dataArray.Length)
						break;
					// dataArray[1] is the OID content length, and adding 2 covers its tag and
					// length bytes.
					byte[] typeArray = new byte[dataArray[0 + 1] + 2];
					// Stops when the value TLV would extend past the attribute body.
					if(typeArray.Length + 2 + dataArray[typeArray.Length + 3] + 2 > dataArray.Length)
						break;
					byte[] valueArray = new byte[dataArray[typeArray.Length + 3] + 2];

					for(int n = 0; n < typeArray.Length; n++)
						typeArray[n] = dataArray[0 + n];
					for(int n = 0; n < valueArray.Length; n++)
						valueArray[n] = dataArray[typeArray.Length + 2 + n];

					// Each OID is compared on its own, and attributes with unlisted OIDs add no
					// text but are still stepped over.
					if(Cryptography2.ASN.ASNProcessor.OidDecode(typeArray) == "2.5.4.12")
					{
                        if (multiLine)
                        {
                            subjectDirectoryAttributes = string.Format("{0}\nStanowisko={1}",
                                subjectDirectoryAttributes, Cryptography2.ASN.ASNProcessor.Utf8StringDecode(valueArray));
                        }
                        else
                        {
                            subjectDirectoryAttributes = string.Format("{0} Stanowisko={1}",
                                subjectDirectoryAttributes, Cryptography2.ASN.ASNProcessor.Utf8StringDecode(valueArray));
                        }
					}

                    if (Cryptography2.ASN.ASNProcessor.OidDecode(typeArray) == "1.3.6.1.5.5.7.9.1")
					{
                        if (multiLine)
                        {
                            subjectDirectoryAttributes = string.Format("{0}\nData urodzenia={1}",
                                subjectDirectoryAttributes, Cryptography2.ASN.ASNProcessor.GeneralizedTimeDecode(valueArray).ToLongDateString());
                        }
                        else
                        {
                            subjectDirectoryAttributes = string.Format("{0} Data urodzenia={1}",
                                subjectDirectoryAttributes, Cryptography2.ASN.ASNProcessor.GeneralizedTimeDecode(valueArray).ToLongDateString());
                        }
					}

                    if (Cryptography2.ASN.ASNProcessor.OidDecode(typeArray) == "1.3.6.1.5.5.7.9.2")
					{
                        if (multiLine)
                        {
                            subjectDirectoryAttributes = string.Format("{0}\nMiejsce urodzenia={1}",
                                subjectDirectoryAttributes, Cryptography2.ASN.ASNProcessor.Utf8StringDecode(valueArray));
                        }
                        else
                        {
                            subjectDirectoryAttributes = string.Format("{0} Miejsce urodzenia={1}",
                                subjectDirectoryAttributes, Cryptography2.ASN.ASNProcessor.Utf8StringDecode(valueArray));
                        }
					}

                    if (Cryptography2.ASN.ASNProcessor.OidDecode(typeArray) == "1.3.6.1.5.5.7.9.3")
					{
                        if (multiLine)
                        {
                            // The gender value "F", in any case, maps to one label, and every
                            // other value maps to the other.
                            subjectDirectoryAttributes = string.Format("{0}\nPłeć={1}",
                                subjectDirectoryAttributes, Cryptography2.ASN.ASNProcessor.Utf8StringDecode(valueArray).ToUpper() == "F" ? "Kobieta" : "Mężczyzna");
                        }
                        else
                        {
                            subjectDirectoryAttributes = string.Format("{0} Płeć={1}",
                                subjectDirectoryAttributes, Cryptography2.ASN.ASNProcessor.Utf8StringDecode(valueArray).ToUpper() == "F" ? "Kobieta" : "Mężczyzna");	
                        }
					}

                    if (Cryptography2.ASN.ASNProcessor.OidDecode(typeArray) == "1.3.6.1.5.5.7.9.4")
					{
                        if (multiLine)
                        {
                            subjectDirectoryAttributes = string.Format("{0}\nKraj pochodzenia={1}",
                                subjectDirectoryAttributes, Cryptography2.ASN.ASNProcessor.Utf8StringDecode(valueArray));
                        }
                        else
                        {
                            subjectDirectoryAttributes = string.Format("{0} Kraj pochodzenia={1}",
                                subjectDirectoryAttributes, Cryptography2.ASN.ASNProcessor.Utf8StringDecode(valueArray));
                        }
					}

                    if (Cryptography2.ASN.ASNProcessor.OidDecode(typeArray) == "1.3.6.1.5.5.7.9.5")
					{
                        if (multiLine)
                        {
                            subjectDirectoryAttributes = string.Format("{0}\nKraj pobytu={1}",
                                subjectDirectoryAttributes, Cryptography2.ASN.ASNProcessor.Utf8StringDecode(valueArray));
                        }
                        else
                        {
                            subjectDirectoryAttributes = string.Format("{0} Kraj pobytu={1}",
                                subjectDirectoryAttributes, Cryptography2.ASN.ASNProcessor.Utf8StringDecode(valueArray));
                        }
					}

					// Together with the loop's own increment, this moves i to the byte right after
					// the attribute SEQUENCE (i + length + 2), so 0x30 bytes inside the attribute
					// are not taken as new attributes.
					i += dataArray.Length + 1;
				}
			}
			return subjectDirectoryAttributes.Trim();
		}

		/// <summary>
		/// Treats the whole RawData as one GeneralizedTime TLV and renders it with the current
		/// culture's long date and long time patterns.
		/// </summary>
		private string InvalidityDateExtension()
		{
			DateTime invalidateTime = Cryptography2.ASN.ASNProcessor.GeneralizedTimeDecode(this.RawData);
			return string.Format("{0} {1}", invalidateTime.ToLongDateString(), invalidateTime.ToLongTimeString());
		}

		/// <summary>
		/// Scans the policy structure through a MemoryStream. SEQUENCE tags are entered by decoding
		/// their length, and any other byte is stepped over one at a time until the next 0x30.
		/// Every OID found after a SEQUENCE is decoded; the first one becomes the policy header,
		/// and the user-notice and CPS qualifier OIDs trigger reading the TLV that follows them.
		/// Later policy OIDs add no header. Example: a policy with a notice and then a CPS
		/// qualifier yields "[1] ...", then "[1,1]" for the notice and "[1,2]" for the CPS text.
		/// </summary>
		private string CertificatePolicies(bool multiLine)
		{
			string NotificationOidValue = "1.3.6.1.5.5.7.2.2";
			MemoryStream memoryStream = new MemoryStream();
			string certificatePolicies = string.Empty;
            // Starts at 0 and becomes 1 once the header is written, so the first qualifier is
            // numbered 1.
            int qualifierTypeNumber = 0;
			memoryStream.Write(this.RawData, 0, this.RawData.Length);
			memoryStream.Position = 0;

			long lengthOfDataLength = 0;
			int dataLength = 0;
			byte dataType = (byte)memoryStream.ReadByte();
			byte[] dataFromInterior = null;
			while(memoryStream.Position < this.RawData.Length)
			{
				if(dataType == 0x30)
				{
					// The SEQUENCE length itself is not used; decoding it only moves the stream
					// past the length bytes to the next tag.
					dataLength = Cryptography2.ASN.ASNProcessor.DataLengthDecode(memoryStream, ref lengthOfDataLength);
					dataType = (byte)memoryStream.ReadByte();
					if(dataType != 0x30 && dataType == 0x06) // OID
					{
						dataLength = Cryptography2.ASN.ASNProcessor.DataLengthDecode(memoryStream, ref lengthOfDataLength);
						// Stops and returns the text built so far if the declared length is
						// negative or exceeds the bytes left.
						if(dataLength < 0 || dataLength > memoryStream.Length - memoryStream.Position)
							break;
						// lengthOfDataLength is the count of length bytes just consumed, so
						// stepping back that many plus one returns to the tag, and the buffer
						// holds the full TLV that OidDecode reads.
						dataFromInterior = new byte[dataLength + lengthOfDataLength + 1];					
						memoryStream.Position = memoryStream.Position - lengthOfDataLength - 1;
						memoryStream.Read(dataFromInterior, 0, dataFromInterior.Length);
						string policyOidValue = Cryptography2.ASN.ASNProcessor.OidDecode(dataFromInterior);
							
						if(certificatePolicies == string.Empty)
						{
                            if (multiLine)
                            {
                                certificatePolicies = string.Format("[1] Zasady certyfikatu:\n   Identyfikator zasad={0}",
                                    policyOidValue);
                            }
                            else
                            {
                                certificatePolicies = string.Format("[1] Zasady certyfikatu: Identyfikator zasad={0}",
                                    policyOidValue);
                            }
							qualifierTypeNumber++;
						}

						if(policyOidValue == NotificationOidValue)
						{
							// Reads the tag and length after the notice OID, then keeps descending
							// through nested SEQUENCEs until the first non-SEQUENCE element, the
							// notice text, is reached.
							dataType = (byte)memoryStream.ReadByte();
							dataLength = Cryptography2.ASN.ASNProcessor.DataLengthDecode(memoryStream, ref lengthOfDataLength);
                            while (dataType == 0x30)
                            {
                                dataType = (byte)memoryStream.ReadByte();
                                dataLength = Cryptography2.ASN.ASNProcessor.DataLengthDecode(memoryStream, ref lengthOfDataLength);
                            }
                            if (dataLength < 0 || dataLength > memoryStream.Length - memoryStream.Position)
                                break;

							// Uses the same rewind as for the OID, so the buffer starts at the tag
							// of the text element.
							dataFromInterior = new byte[dataLength + lengthOfDataLength + 1];					
							memoryStream.Position = memoryStream.Position - lengthOfDataLength - 1;
							memoryStream.Read(dataFromInterior, 0, dataFromInterior.Length);

                            if (multiLine)
                            {
                                certificatePolicies = string.Format("{0}\n   [1,{1}] Informacje o kwalifikatorze zasad:\n      Identyfikator kwalifikatora zasad=Powiadomienie użytkownika\n      Kwalifikator:\n      Tekst uwagi={2}",
                                    certificatePolicies, qualifierTypeNumber, Cryptography2.ASN.ASNProcessor.Utf8StringDecode(dataFromInterior));
                            }
                            else
                            {
                                certificatePolicies = string.Format("{0} [1,{1}] Informacje o kwalifikatorze zasad: Identyfikator kwalifikatora zasad=Powiadomienie użytkownika Kwalifikator: Tekst uwagi={2}",
                                    certificatePolicies, qualifierTypeNumber, Cryptography2.ASN.ASNProcessor.Utf8StringDecode(dataFromInterior));
                            }
							qualifierTypeNumber++;
						}
						if(policyOidValue == "1.3.6.1.5.5.7.2.1")
						{
							// The element after the CPS OID is read as one TLV and shown through
							// Utf8StringDecode.
							dataType = (byte)memoryStream.ReadByte();
							dataLength = Cryptography2.ASN.ASNProcessor.DataLengthDecode(memoryStream, ref lengthOfDataLength);
							if(dataLength < 0 || dataLength > memoryStream.Length - memoryStream.Position)
								break;
							dataFromInterior = new byte[dataLength + lengthOfDataLength + 1];					
							memoryStream.Position = memoryStream.Position - lengthOfDataLength - 1;
							memoryStream.Read(dataFromInterior, 0, (int) (dataLength + lengthOfDataLength + 1));

                            if (multiLine)
                            {
                                certificatePolicies = string.Format("{0}\n   [1,{1}] Informacje o kwalifikatorze zasad:\n      Identyfikator kwalifikatora zasad=CPS\n      Kwalifikator:\n         {2}",
                                    certificatePolicies, qualifierTypeNumber, Cryptography2.ASN.ASNProcessor.Utf8StringDecode(dataFromInterior));
                            }
                            else
                            {
                                certificatePolicies = string.Format("{0} [1,{1}] Informacje o kwalifikatorze zasad: Identyfikator kwalifikatora zasad=CPS Kwalifikator: {2}",
                                    certificatePolicies, qualifierTypeNumber, Cryptography2.ASN.ASNProcessor.Utf8StringDecode(dataFromInterior));
                            }
							qualifierTypeNumber++;
						}					
					}
				}
				else
				{
					// Non-SEQUENCE bytes, including the OID tag left in dataType after a policy is
					// handled, are skipped one byte at a time.
					dataType = (byte)memoryStream.ReadByte();
				}
			}
			return certificatePolicies;
		}

		/// <summary>
		/// Walks the statements through a stream and remembers the last decoded OID in
		/// oidValueFromMemory. That value carries over between passes, so its branch keeps running
		/// until another OID is read. Three OIDs are handled: the compliance marker sets a fixed
		/// sentence, the status OID maps an ENUMERATED value from 1 to 4 to a role label, and the
		/// limit OID reads a currency string, an amount and an exponent. Any exception discards all
		/// partial results and yields an empty string.
		/// </summary>
		private string IssuerDeclaration(bool multiLine)
		{
			string QcCompliance = "0.4.0.1862.1.1";
			string Status = "1.2.616.1.101.3.1.1.2";
			string Limit = "0.4.0.1862.1.2";
			string qualifyedEntityCertificate = string.Empty;
			string entityStatusCertificate = string.Empty;
			string transactionLimit = string.Empty;
			string issuerDeclaration = string.Empty;
			int amount = 0;
			int exponent = 0;
			int transactionInt = 0;
			MemoryStream memoryStream = new MemoryStream();
			byte dataType = 0;
			int dataLength = 0;
			long lengthOfDataLength = 0;
			string oidValueFromMemory = string.Empty;
			byte[] dataFromInterior = null;
			try
			{
				memoryStream.Write(this.RawData, 0, this.RawData.Length);						
				// The position is reset after the write so that reading begins at the first tag of
				// RawData.
				memoryStream.Position = 0;
				dataType = (byte)memoryStream.ReadByte();
				// skip the first data type. Just fo go into loop
				if(dataType == 0x30) 
				{
					dataLength = Cryptography2.ASN.ASNProcessor.DataLengthDecode(memoryStream, ref lengthOfDataLength);
					dataType = (byte)memoryStream.ReadByte(); 					
				}
				
				// Ends the loop when a pass did not move the stream, which happens when no branch
				// consumed bytes.
				long previousPosition = -1;
				while(memoryStream.Position < memoryStream.Length)
				{
					if(memoryStream.Position == previousPosition)
						break;
					previousPosition = memoryStream.Position;
					// foreach pair of details a sequence is established in special cases eg when an OID is followed by a sequence. On 
					// subsequent passes these extra sequences need to be skipped not to disable execution.
					if(dataType == 0x30)
					{
						// Nested SEQUENCE headers are consumed until a non-SEQUENCE tag is
						// reached, and their lengths are not used.
						while(dataType == 0x30)
						{
							dataLength = Cryptography2.ASN.ASNProcessor.DataLengthDecode(memoryStream, ref lengthOfDataLength);						
							dataType = (byte)memoryStream.ReadByte();
						}						
					}
					if(dataType == 0x06) // OID encountered
					{
						dataLength = Cryptography2.ASN.ASNProcessor.DataLengthDecode(memoryStream, ref lengthOfDataLength);
						dataFromInterior = new byte[dataLength + lengthOfDataLength + 1];					
						memoryStream.Position = memoryStream.Position - lengthOfDataLength - 1;
						memoryStream.Read(dataFromInterior, 0, dataFromInterior.Length);
						oidValueFromMemory = Cryptography2.ASN.ASNProcessor.OidDecode(dataFromInterior);
						// Leaves the tag of the element after the OID in dataType for the branch
						// that handles it.
						dataType = (byte)memoryStream.ReadByte();
					}
					if(oidValueFromMemory == QcCompliance)
					{						
						qualifyedEntityCertificate = "Oświadczenie wydawcy=Certyfikat kwalifikowany wydany przez kwalifikowany podmiot";
						// Reads the next tag only while bytes remain, so the loop condition can
						// end the walk.
						if(memoryStream.Position < memoryStream.Length)
							dataType = (byte)memoryStream.ReadByte();
					}
					if(oidValueFromMemory == Status)
					{
						// dataType already holds the value's tag, so only its length is decoded
						// before the rewind that captures the full TLV.
						dataLength = Cryptography2.ASN.ASNProcessor.DataLengthDecode(memoryStream, ref lengthOfDataLength);
						dataFromInterior = new byte[dataLength + lengthOfDataLength + 1];					
						memoryStream.Position = memoryStream.Position - lengthOfDataLength - 1;
						memoryStream.Read(dataFromInterior, 0, dataFromInterior.Length);
						long statusValue = Cryptography2.ASN.ASNProcessor.EnumeratedDecode(dataFromInterior);
						// Values outside 1 to 4 leave the status text empty, and statusValue - 1
						// turns the enumeration into a zero-based case.
						if(statusValue <= 4 && statusValue >= 1)
						{
							switch(((int)(statusValue - 1)))
							{
								case 0:
									entityStatusCertificate = "Podmiot występuje jako=W imieniu własnym";
									break;
								case 1:
									entityStatusCertificate = "Podmiot występuje jako=Upoważniony przedstawiciel";
									break;
								case 2:
									entityStatusCertificate = "Podmiot występuje jako=Członek organu";
									break;
								case 3:
									entityStatusCertificate = "Podmiot występuje jako=Organ władzy publicznej";
									break;
							}
						}
						if(memoryStream.Position < memoryStream.Length)
							dataType = (byte)memoryStream.ReadByte();
					}
					if(oidValueFromMemory == Limit)
					{										
						// skip the first data type. Just fo go into loop
						if(dataType == 0x30) 
						{
							while(dataType == 0x30)
							{
								dataLength = Cryptography2.ASN.ASNProcessor.DataLengthDecode(memoryStream, ref lengthOfDataLength);						
								dataType = (byte)memoryStream.ReadByte();
							}
						}
						// After the SEQUENCE headers, three TLVs follow in order: the currency
						// string, the amount INTEGER and the exponent INTEGER.
						dataLength = Cryptography2.ASN.ASNProcessor.DataLengthDecode(memoryStream, ref lengthOfDataLength);
						dataFromInterior = new byte[dataLength + lengthOfDataLength + 1];					
						memoryStream.Position = memoryStream.Position - lengthOfDataLength - 1;
						memoryStream.Read(dataFromInterior, 0, dataFromInterior.Length);
						transactionLimit = Cryptography2.ASN.ASNProcessor.Utf8StringDecode(dataFromInterior);
						dataType = (byte)memoryStream.ReadByte();
						dataLength = Cryptography2.ASN.ASNProcessor.DataLengthDecode(memoryStream, ref lengthOfDataLength);
						dataFromInterior = new byte[dataLength + lengthOfDataLength + 1];					
						memoryStream.Position = memoryStream.Position - lengthOfDataLength - 1;
						memoryStream.Read(dataFromInterior, 0, dataFromInterior.Length);
						amount = (int)Cryptography2.ASN.ASNProcessor.IntegerDecode(dataFromInterior);						
						dataType = (byte)memoryStream.ReadByte();
						dataLength = Cryptography2.ASN.ASNProcessor.DataLengthDecode(memoryStream, ref lengthOfDataLength);
						dataFromInterior = new byte[dataLength + lengthOfDataLength + 1];					
						memoryStream.Position = memoryStream.Position - lengthOfDataLength - 1;
						memoryStream.Read(dataFromInterior, 0, dataFromInterior.Length);
						exponent = (int)Cryptography2.ASN.ASNProcessor.IntegerDecode(dataFromInterior);
						// The limit is the amount times ten to the power of the exponent,
						// truncated to int. Example: amount 5 and exponent 3 give 5000, shown as
						// "Limit transakcji=5000" followed directly by the currency text, as in
						// 5000EUR.
						transactionInt = (int)(amount * Math.Pow(10, exponent));
						transactionLimit = string.Format("Limit transakcji={0}{1}", transactionInt, transactionLimit);
						if(memoryStream.Position < memoryStream.Length)
							dataType = (byte)memoryStream.ReadByte();
					}					
				}
				// Multi-line output puts \r\n between parts. Without the compliance sentence, only
				// the status and limit are joined, and an empty part still leaves its separator.
				if(multiLine)
					issuerDeclaration = qualifyedEntityCertificate != string.Empty ?
						string.Format("{0}\r\n{1}\r\n{2}", qualifyedEntityCertificate, entityStatusCertificate, transactionLimit) :
						string.Format("{0}\r\n{1}", entityStatusCertificate, transactionLimit);
				else
					issuerDeclaration = qualifyedEntityCertificate != string.Empty ?
						string.Format("{0} {1}, {2}", qualifyedEntityCertificate, entityStatusCertificate, transactionLimit) :
						string.Format("{0}, {1}", entityStatusCertificate, transactionLimit);
			}
			catch // nothing we could do here, return an empty string.
			{
				issuerDeclaration = string.Empty;
			}
			return issuerDeclaration;
		}

		/// <summary>
		/// Renders RawData as a hex dump of eight bytes per row. Each row holds the hex bytes, two
		/// spaces, and the same bytes as characters. Bytes from 0x20 to 0x7c show as themselves and
		/// all others as a dot. Empty RawData yields an empty string.
		/// </summary>
		private string Unknown(bool multiLine)
		{
			string hexaDecimalValues = string.Empty;
			string asciiValues = string.Empty;
			string hexBytes = string.Empty;

			for(int i = 0; i < this.RawData.Length; i++)
			{
				// hexBytes and asciiValues collect the current row and are cleared after each full
				// row.
				hexBytes = string.Format("{0} {1:x2}", hexBytes, this.RawData[i]);
				if(this.RawData[i] > 0x1f && this.RawData[i] < 0x7d)
					asciiValues = string.Format("{0} {1}", asciiValues, (char)this.RawData[i]);
				else
					asciiValues = string.Format("{0} {1}", asciiValues, ".");

				// (i + 9) % 8 == 0 holds exactly when i + 1 is a multiple of 8, that is, after the
				// 8th, 16th and later bytes. Only full rows get a line break in multi-line mode,
				// and in single-line mode rows are joined with nothing between them.
				if((i + 9) % 8 == 0)
				{
					hexaDecimalValues = string.Format("{0}{1}  {2}{3}", hexaDecimalValues, hexBytes.Trim(),
						asciiValues.Trim(), multiLine ? "\r\n" : string.Empty);
					hexBytes = string.Empty;
					asciiValues = string.Empty;
				}
				else if(i == this.RawData.Length - 1)
				{
					string blankSpace = string.Empty;
					// Pads a short last row with three spaces per missing byte so its character
					// column lines up. Example: with 3 bytes in total, i = 2 and (2 + 9) % 8 = 3,
					// so 5 pads of three spaces stand in for the 5 absent " xx" entries.
					for(int n = 0; n < 8 - (i + 9) % 8; n++)
						blankSpace = string.Format("{0}{1}", blankSpace, "   ");
					hexaDecimalValues = string.Format("{0}{1}{2}  {3}", hexaDecimalValues, 
						hexBytes.Trim(), blankSpace, asciiValues.Trim());
				}
			}
			return hexaDecimalValues;
		}

		public Extension(X509Extension extension)
		{
			// Takes over the OID, raw bytes and criticality of the given extension, so the
			// formatters below read the same RawData.
			base.CopyFrom(extension);
		}

		/// <summary>
		/// Format the extension object into human readable form.
		/// </summary>
		/// <param name="multiLine">Multiline or single line return value.</param>
		/// <returns>A human readable form of the extension.</returns>
		public override string Format(bool multiLine)
		{
			string formatted = string.Empty;
			// The four handled OIDs are checked first. Any other OID with a non-empty friendly
			// name goes to the platform formatter, and only the rest get the hex dump.
			if(base.Oid.Value == "2.5.29.9") // SubjectDirectoryAttributes
				formatted = SubjectDirectoryAttributes(multiLine);
			else if(base.Oid.Value == "2.5.29.24") // Invalidity Date
				formatted = InvalidityDateExtension();
			else if(base.Oid.Value == "2.5.29.32") // Certificate Policies
				formatted = CertificatePolicies(multiLine);
			else if(base.Oid.Value == "1.3.6.1.5.5.7.1.3") // IssuerDeclaration
				formatted = IssuerDeclaration(multiLine);
			else if(base.Oid.FriendlyName != string.Empty) // we have a friendly name
				formatted = base.Format(multiLine);
			else 
				formatted = Unknown(multiLine);
			return formatted;
		}

		private string OidFriendlyName()
		{
			// Stores pairs flat, with each OID followed by its label, so the index found for an
			// OID plus one is its label. If the OID is not listed, the platform friendly name is
			// used, and if that is empty, a fixed label.
			ArrayList oidFriendlyNames = new ArrayList();
			oidFriendlyNames.Add("2.5.29.9");
			oidFriendlyNames.Add("Atrybuty katalogu podmiotu");
			oidFriendlyNames.Add("2.5.29.24");
			oidFriendlyNames.Add("Data zgłoszenia");
			oidFriendlyNames.Add("2.5.29.32");
			oidFriendlyNames.Add("Zasady certyfikatu");
			oidFriendlyNames.Add("1.3.6.1.5.5.7.1.3");
			oidFriendlyNames.Add("Deklaracja wydawcy");
			string friendlyName = "Nieznane";
			// IndexOf compares whole strings, and no label here equals an OID value, so a hit is
			// always at an OID slot.
			int i = oidFriendlyNames.IndexOf(base.Oid.Value);
			if(i > -1)
				friendlyName = (string) oidFriendlyNames[i + 1];
			else if(base.Oid.FriendlyName != string.Empty)
				friendlyName = base.Oid.FriendlyName;
			return friendlyName;
		}

		/// <summary>
		/// Hides X509Extension.Oid with new, so it runs only when accessed through an Extension
		/// reference. Each get writes the label from OidFriendlyName into the base Oid object
		/// before returning that same object.
		/// </summary>
		public new System.Security.Cryptography.Oid Oid
		{
			get
			{
				base.Oid.FriendlyName = OidFriendlyName();
				return base.Oid;
			}
		}
	}

	/// <summary>
	/// CertificateCollection provides a list of certificates. An example of a list of certificates
	/// is the value of SubjectDirectoryCertificetes X509Extension as contained in a qualified certificate.
	/// </summary>
	public class CertificateCollection : ICollection
	{
		/// <summary>
		/// The backing list, which is also handed to each Enumerator and read directly by it.
		/// </summary>
		private ArrayList certificates;

		/// <summary>
		/// The certificate collection constructor.
		/// </summary>
		public CertificateCollection()
		{
			certificates = new ArrayList();
		}

		/// <summary>
		/// Add a certificate to the collection
		/// </summary>
		/// <param name="certificate">The certificate to add.</param>
		/// <returns>The index of the added certificate.</returns>
		public virtual int Add(Certificate certificate)
		{
			// ArrayList.Add returns the zero-based index of the new item.
			return certificates.Add(certificate);
		}

		// Implement the ICollection interface.
		/// <summary>
		/// Copies the collection to an array.
		/// </summary>
		/// <param name="certificates">the array to copy the collection to.</param>
		/// <param name="index">where to start the placement.</param>
		public virtual void CopyTo(Array certificates, int index)
		{
			// Writes items one by one, starting at index; Array.SetValue throws if the target is
			// too short or its element type cannot hold the item.
			foreach (Certificate currentObject in this.certificates)
			{
				certificates.SetValue(currentObject, index);
				index++;
			}
		}
		
		
		/// <summary>
		/// Returns an new collection enumerator.
		/// </summary>
		/// <returns>A certificate collection enumerator.</returns>
		public virtual IEnumerator GetEnumerator()
		{
			// Each call returns a new enumerator over the live list, positioned before the first
			// item.
			return new Enumerator(certificates);
		}
		
		/// <summary>
		/// Tells whether the collection is synchronized.
		/// </summary>
		public virtual bool IsSynchronized
		{ 
			// No member takes a lock, so callers that share the collection across threads must
			// lock SyncRoot themselves.
			get{return false;}
		}

		/// <summary>
		/// The instance of the collection.
		/// </summary>
		public virtual object SyncRoot
		{
			get{return this;}
		}
		
		/// <summary>
		/// The number of certificates in the collection.
		/// </summary>
		public virtual int Count
		{
			get{return certificates.Count;}
		}
		
		/// <summary>
		/// A certificate enumerator.
		/// </summary>
		public class Enumerator : IEnumerator
		{
			ArrayList certificates;
			int Cursor;

			/// <summary>
			/// The enumerator initializer.
			/// </summary>
			/// <param name="certificates">The collection of certificates.</param>
			public Enumerator(ArrayList certificates)
			{
				// Keeps a reference to the caller's list, not a copy, so Count is read afresh on
				// every call.
				this.certificates = certificates;
				// -1 means before the first item, and a value equal to Count means past the end.
				Cursor = -1;
			}
		
			void IEnumerator.Reset()
			{
				Cursor = -1;
			}
		
			bool IEnumerator.MoveNext() 
			{
				// The cursor stops at Count, so calls after the end keep returning false instead
				// of moving further.
				if (Cursor < certificates.Count) 
					Cursor++;
				return (Cursor != certificates.Count);
			}
		
			object IEnumerator.Current 
			{	
				get 
				{					
					// Throws before the first MoveNext and after the end, as IEnumerator requires.
					if (Cursor < 0 || Cursor == certificates.Count) 
						throw new System.InvalidOperationException();
			        return certificates[Cursor];
				}
			}		
		}
	}
}
