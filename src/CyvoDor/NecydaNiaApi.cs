/*
 * Creates, countersigns and checks XAdES-style XML signatures built on SignedXml, with RFC 3161
 * timestamps from a TSA and the signing time read from NTP servers. Sign and Countersign share one
 * path: they create or load the document, give the signature an Id of the form s{n}.v1, and add
 * the signed QualifyingProperties, the references and the key info. They then compute the
 * signature, tag SignatureValue, optionally attach a signature timestamp, and import the signature
 * into the document. Both Verify overloads walk the same pieces in reverse: KeyInfo certificate,
 * QualifyingProperties, SigningCertificate, SigningTime, timestamps, the cryptographic value and
 * finally the signer certificate status. Ids derived from the signature Id (.sp, .rsp, .r{n}, .sv)
 * link the parts, and the verification helpers turn their exceptions into status values.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using Cryptography2.XAdES;
using Cryptography2.Certificates;
using Cryptography2.CRLs;
using Cryptography2.RFC3161;
using CyvoDor;
using Cryptography2.NTP;
using TimeZone;

namespace CyvoDor
{
    /// <summary>
    /// The class holds no fields. All of its methods, apart from the static ByteArrayToHexString,
    /// work only on what the caller passes in and hands results back through return values and ref
    /// parameters.
    /// </summary>
    internal class NecydaNiaApi
    {

         #region ---- QUALIFYING PROPERTIES -----

        /// <summary>
        /// Verifica si la firma tiene un elemento qualifyingproperties valido.
        /// </summary>
        /// <param name="signature">Nodo de la firma.</param>
        /// <returns>Estado del elemento QualifyingProperties.</returns>
        public SignatureAttributesStatus QualifyingPropertiesStatus(SignedXml signature)
        {
            // Starts as Valid and is lowered by each failed step. Later steps run only while it is
            // still Valid, so the first failure decides the result.
            SignatureAttributesStatus status = SignatureAttributesStatus.Valid;

            try
            {
                // Takes the first QualifyingProperties in the XAdES namespace anywhere under the
                // signature. If there is none, the indexer yields null, the next statement throws,
                // and the catch reports NotValid.
                XmlElement qualifyingProperties = (XmlElement)signature.GetXml().GetElementsByTagName("QualifyingProperties", "http://uri.etsi.org/01903/v1.3.2#")[0];
                // Exactly two attributes are allowed, the Target and the xades namespace
                // declaration. Any extra attribute, such as an Id, makes the element BadFormat.
                status = (qualifyingProperties.Attributes.Count == 2) ? SignatureAttributesStatus.Valid : SignatureAttributesStatus.BadFormat;

                // Verifica los atributo XmlNs y Taget
                if (status == SignatureAttributesStatus.Valid)
                {
                    // Assigned here only so that the variable is initialised; the branches below
                    // pick whichever attribute is really Target. Target must then equal "#" plus
                    // Signature.Id, compared upper-cased. For Id s2.v1, both "#s2.v1" and "#S2.V1"
                    // pass, and any other value gives NotValid rather than BadFormat.
                    XmlAttribute targetAtributeValue = qualifyingProperties.Attributes[0];

                    // Names are compared upper-cased and may come in either order. An element that
                    // declares its namespace as a default "xmlns" instead of "xmlns:xades" does
                    // not match either branch and is BadFormat.
                    if (qualifyingProperties.Attributes[0].Name.ToUpper() == "TARGET" && qualifyingProperties.Attributes[1].Name.ToUpper() == "XMLNS:XADES")
                        targetAtributeValue = qualifyingProperties.Attributes[0];
                    else if (qualifyingProperties.Attributes[1].Name.ToUpper() == "TARGET" && qualifyingProperties.Attributes[0].Name.ToUpper() == "XMLNS:XADES")
                        targetAtributeValue = qualifyingProperties.Attributes[1];
                    else
                        status = SignatureAttributesStatus.BadFormat;

                    // Verifica del Id dela firma
                    if (status == SignatureAttributesStatus.Valid)
                        status = String.Format("#{0}", signature.Signature.Id.ToUpper()) == targetAtributeValue.Value.ToUpper() ? SignatureAttributesStatus.Valid : SignatureAttributesStatus.NotValid;

                }
            }
            catch
            {
                // A BadFormat found before the exception is kept. Only an exception hit while
                // still Valid, such as a missing element or a null signature Id, becomes NotValid.
                if (status == SignatureAttributesStatus.Valid)
                    status = SignatureAttributesStatus.NotValid;

            }

            return status;
        }

         #endregion



        #region ---  SIGNING CERTIFICATE ---
        /// <summary>
        /// Checks that the signature carries exactly one SigningCertificate with exactly one
        /// CertID, and that its digest matches the certificate the Verify methods took from
        /// KeyInfo. The CertID's digest method and value are written to the ref outputs before the
        /// match is tested. They are therefore filled even when the result is NotValid, but left
        /// untouched when the result is BadFormat.
        /// </summary>
        public SignatureStatus VerifySigningCertificate(SignedXml signature, X509Certificate2 certificate, ref string hashAlgorithm, ref byte[] hashValue)
        {
            SignatureStatus status = SignatureStatus.Valid;

            try
            {
                SigningCertificateProperty signingCertificateProperty = new SigningCertificateProperty();

                XmlNodeList signingCertificateNodes = signature.GetXml().GetElementsByTagName("SigningCertificate", "http://uri.etsi.org/01903/v1.3.2#");

                // No SigningCertificate element, or more than one, is BadFormat, and nothing is
                // loaded.
                if (signingCertificateNodes.Count != 1)
                    status = SignatureStatus.BadFormat;

                // signingcertificatedproperty nodes verification
                // Only signingcertificate nodes v2 suported sha1
                if (status == SignatureStatus.Valid)
                {
                    signingCertificateProperty.LoadXml((XmlElement)signingCertificateNodes[0]);

                    // A property that lists several CertIDs, for instance a whole chain, is
                    // rejected as BadFormat.
                    if (signingCertificateProperty.CertIds.Count != 1)
                        status = SignatureStatus.BadFormat;

                }

                if (status == SignatureStatus.Valid)
                {
                    // certificate hash alghoritm and value
                    hashAlgorithm = signingCertificateProperty.CertIds[0].CertDigest.DigestMethod;
                    hashValue = signingCertificateProperty.CertIds[0].CertDigest.DigestValue;

                    // verifica certif
                    CertificateCollection certificates = new CertificateCollection();
                    // Only this one certificate goes into the collection, so the CertID must
                    // describe the signer certificate itself.
                    certificates.Add(new Certificate(certificate));

                    // The comparison is made with the SHA-1 digest URL given here. A digest that
                    // does not match gives NotValid, while the outputs already hold the values
                    // read from the XML.
                    if (!signingCertificateProperty.Verify(certificates, System.Security.Cryptography.Xml.SignedXml.XmlDsigSHA1Url))
                        status = SignatureStatus.NotValid;
                }

            }
            catch
            {
                // A BadFormat is kept as it is; an exception from LoadXml or Verify while still
                // Valid turns into NotValid.
                if (status == SignatureStatus.Valid)
                    status = SignatureStatus.NotValid;
            }


            return status;
        }

        #endregion


        #region --- SIGNING TIME ----

        /// <summary>
        /// Obtiene la fecha y hora desde los servidores NTP.
        /// </summary>
        public bool GetSigningTimeValue(ArrayList ntpServers, ref DateTime dateTime)
        {
            // Stays false, with dateTime unchanged, when the server list is empty or no server
            // synchronizes.
            bool synchro = false;


            try
            {
                NTP sntp;

                // NTP connection whith server
                foreach (string ntpServer in ntpServers)
                {
                    // Builds a new client for each server in list order, passing the same two
                    // fixed arguments each time. Every entry must be a string, or the loop's cast
                    // throws and the method returns false.
                    sntp = new NTP(ntpServer, 3, false);
                    synchro = sntp.Synchronize();

                    if (synchro)
                    {
                        dateTime = sntp.TransmitTimestamp();
                        // The first server that synchronizes supplies the time, and the servers
                        // after it are never contacted.
                        break;
                    }
                }




            }
            catch
            {
                // An exception from any server leaves the whole loop, so the servers after it are
                // not tried and the call reports failure.
                synchro = false;
            }


            return synchro;
        }

        /// <summary>
        /// Verifica el signing time.
        /// </summary>
        /// <param name="signature">nodoXml</param>
        public SignatureAttributesStatus VerifySigningTime(SignedXml signature, ref DateTime signingTime, ref DateTime signingTimeUtc)
        {
            // Outputs are written only when the offset check passes. On BadFormat or NotValid the
            // caller keeps whatever values it passed in.
            SignatureAttributesStatus status = SignatureAttributesStatus.Valid;

            try
            {
                SigningTimeProperty signingTimeProperty = new SigningTimeProperty();
                // Loads the first SigningTime in the XAdES namespace. A missing or unparsable
                // element throws, and the catch turns that into NotValid.
                signingTimeProperty.LoadXml((XmlElement)signature.GetXml().GetElementsByTagName("SigningTime", "http://uri.etsi.org/01903/v1.3.2#")[0]);


                // Check offset DateTime value (second)
                if (signingTimeProperty.Offset.TotalSeconds != 3600.0 && signingTimeProperty.Offset.TotalSeconds != 7200.0)
                {
                    // Only offsets of exactly 3600 or 7200 seconds, that is +1 h or +2 h, are
                    // accepted. An offset of 0 or of 5400 seconds is BadFormat.
                    // AddXAdESSignedProperties writes the local-minus-universal difference, so
                    // signatures made under any other offset fail this check.
                    status = SignatureAttributesStatus.BadFormat;
                }

                if (status == SignatureAttributesStatus.Valid)
                {
                    // The local value is stored unchanged. The second output is the value plus the
                    // offset: for 10:00 with an offset of 3600 s it becomes 11:00.
                    signingTime = signingTimeProperty.Value;
                    signingTimeUtc = signingTimeProperty.Value + signingTimeProperty.Offset;
                }
            }
            catch
            {
                if (status == SignatureAttributesStatus.Valid)
                    status = SignatureAttributesStatus.NotValid;
            }

            return status;
        }

        #endregion



         #region -- SIGNATURE TIME STAMP ---

        /// <summary>
        /// Realiza la verificaion del elemento xml signature-time-stamp
        /// </summary>
        /// <param name="signature">Nodo de una firma en formato xml.</param>
        /// <returns>Un valor de tipo SignatureAttributesStatus que indica la validez del elemento </returns>
        public SignatureAttributesStatus VerifySignatureTimeStamp(XmlElement signature, X509Chain chain, CRLCollection crlStore, ref DateTime timestampDateTime, ref DateTime timestampDateTimeUtc, ref X509Certificate2 x509TSA, ref X509CertificateStatus x509TSAStatus)
        {
            // The caller's ref outputs change only once the token has verified. Earlier failures
            // leave the date, certificate and certificate status that the caller passed in.
            SignatureAttributesStatus status = SignatureAttributesStatus.Valid;

            try
            {
                // Searches the whole signature subtree, and only the first SignatureTimeStamp
                // found is checked below. An empty result sets NotExist, which the XAdES-A Verify
                // treats as BadFormat and the basic Verify only records.
                XmlNodeList signatureTimeStampNodes = signature.GetElementsByTagName("SignatureTimeStamp", "http://uri.etsi.org/01903/v1.3.2#");


                // Verifica la existencia de los tiemStamp.
                if (signatureTimeStampNodes.Count == 0)
                    status = SignatureAttributesStatus.NotExist;


                // Cargamos el tiepo timestam de la firma
                SignatureTimeStampProperty signatureTimeStampProperty = new SignatureTimeStampProperty();

                // Verifica que el contenido del timepstam es correcto respect a la firma
                if (status == SignatureAttributesStatus.Valid)
                {
                    // Only the first encapsulated token is read. Its PKI status is read as a byte,
                    // and any value above 1 counts as refused, giving NotValid before the token is
                    // verified against the signature.
                    signatureTimeStampProperty.LoadXml((XmlElement)signatureTimeStampNodes[0]);

                    // Verifica si es un RFC3161 valido
                    if ((byte)(signatureTimeStampProperty.EncapsulatedTimeStamps[0] as EncapsulatedTimeStamp).Value.Response.status.status > 1)
                        status = SignatureAttributesStatus.NotValid;
                }

                // Verifica el time stamp.
                if (status == SignatureAttributesStatus.Valid)
                    status = signatureTimeStampProperty.Verify(signature, new XmlDsigExcC14NWithCommentsTransform(), true) ? SignatureAttributesStatus.Valid : SignatureAttributesStatus.NotValid;

                // Verifica el certificado de la TSA y el Valor
                if (status == SignatureAttributesStatus.Valid)
                {
                    // genTime serves as the timestamp output and also as the moment at which the
                    // TSA certificate is judged below.
                    timestampDateTime = (signatureTimeStampProperty.EncapsulatedTimeStamps[0] as EncapsulatedTimeStamp).Value.Response.tstInfo.genTime;

                    // UTC to Local Time
                    TimeZoneConverter timeZoneTo = new TimeZoneConverter();
                    // The second output receives genTime passed through the converter's
                    // ToLocalTime. VerifyArchiveTimeStamp uses the same call.
                    timestampDateTimeUtc = timeZoneTo.ToLocalTime(timestampDateTime);
                    
                    // X509 TSA
                    x509TSA = (signatureTimeStampProperty.EncapsulatedTimeStamps[0] as EncapsulatedTimeStamp).Value.X509Tsa;
                    

                    // Certificvate de la TSA
                    Certificate certificate = new Certificate(x509TSA);


                    // With no chain, the TSA certificate is judged against the current user's
                    // intermediate CA store, which is the basic Verify path. With a chain, it is
                    // judged against the chain's extra store and the given CRLs, which the XAdES-A
                    // path fills from CertificateValues and RevocationValues.
                    if (chain == null)
                        x509TSAStatus = certificate.Verify(StoreName.CertificateAuthority, StoreLocation.CurrentUser, timestampDateTime);
                    else
                        x509TSAStatus = certificate.Verify(chain.ChainPolicy.ExtraStore, crlStore,  timestampDateTime);
                }

                // Verifica si el status del certificado es otro y depende del status actual, diera la validez o no de la firma digital.
                if (status == SignatureAttributesStatus.Valid && x509TSAStatus != X509CertificateStatus.Valid)
                {
                    // TimeNotValid and Revoked make the timestamp NotValid. Any other non-Valid
                    // status, such as CrlNotFound, leaves it Incomplete, and the raw certificate
                    // status remains in x509TSAStatus for the caller to inspect.
                    switch (x509TSAStatus)
                    {
                        case X509CertificateStatus.TimeNotValid:
                            status = SignatureAttributesStatus.NotValid;
                            break;
                        case X509CertificateStatus.Revoked:
                            status = SignatureAttributesStatus.NotValid;
                            break;
                        default:
                            status = SignatureAttributesStatus.Incomplete;
                            break;

                    }
                }


            }
            catch
            {
                // Only an exception hit while still Valid becomes NotValid. NotExist and BadFormat
                // survive.
                if (status == SignatureAttributesStatus.Valid)
                    status = SignatureAttributesStatus.NotValid;

            }

            return status;
        }
        #endregion

        #region -- ARCHIVE TIME STAMP --
        /// <summary>
        /// Checks the single ArchiveTimeStamp of a XAdES-A signature the same way
        /// VerifySignatureTimeStamp checks the signature timestamp. Here the property's Verify also
        /// receives the file path, the whole document, the signature and the ArchiveTimeStamp
        /// element itself. The outputs follow the same rule: time, converted time, TSA certificate
        /// and its status are set only once the token verifies.
        /// </summary>
        public SignatureAttributesStatus VerifyArchiveTimeStamp(string path, XmlDocument document, XmlElement signature, X509Chain chain, CRLCollection crlStore, ref DateTime timestampDateTime, ref DateTime timestampDateTimeUtc, ref X509Certificate2 x509TSA, ref X509CertificateStatus x509TSAStatus)
        {
            SignatureAttributesStatus status = SignatureAttributesStatus.Valid;


            try
            {
                XmlNodeList archiveTimeStampNodes = signature.GetElementsByTagName("ArchiveTimeStamp", "http://uri.etsi.org/01903/v1.3.2#");

                // Verifica la existencia de los tiemStamp.
                if (archiveTimeStampNodes.Count == 0)
                    status = SignatureAttributesStatus.NotExist;

                // Two or more ArchiveTimeStamp elements are BadFormat. This cannot clash with
                // NotExist, because the counts exclude each other.
                if (archiveTimeStampNodes.Count > 1)
                    status = SignatureAttributesStatus.BadFormat;

                // Cargamos el tiepo timestam de la firma
                ArchiveTimeStampProperty archiveTimeStampProperty = new ArchiveTimeStampProperty();

                // Verifica que el contenido del timepstam es correcto respect a la firma
                if (status == SignatureAttributesStatus.Valid)
                {
                    // Loads the one ArchiveTimeStamp. As with the signature timestamp, only its
                    // first token is read, and a PKI status above 1 is NotValid.
                    archiveTimeStampProperty.LoadXml((XmlElement)archiveTimeStampNodes[0]);

                    // Verifica si es un RFC3161 valido
                    if ((byte)(archiveTimeStampProperty.EncapsulatedTimeStamps[0] as EncapsulatedTimeStamp).Value.Response.status.status > 1)
                        status = SignatureAttributesStatus.NotValid;
                }

                // Verifica el time stamp.
                if (status == SignatureAttributesStatus.Valid)
                    status = archiveTimeStampProperty.Verify(path, document, signature, (XmlElement)archiveTimeStampNodes[0], new XmlDsigExcC14NWithCommentsTransform(), true) ? SignatureAttributesStatus.Valid : SignatureAttributesStatus.NotValid;

                // Verifica el certificado de la TSA y el Valor
                if (status == SignatureAttributesStatus.Valid)
                {
                    // genTime of the archive token becomes the time at which its TSA certificate
                    // is checked.
                    timestampDateTime = (archiveTimeStampProperty.EncapsulatedTimeStamps[0] as EncapsulatedTimeStamp).Value.Response.tstInfo.genTime;

                    // UTC to Local Time
                    TimeZoneConverter timeZoneTo = new TimeZoneConverter();
                    timestampDateTimeUtc = timeZoneTo.ToLocalTime(timestampDateTime);

                    // X509 TSA
                    x509TSA = (archiveTimeStampProperty.EncapsulatedTimeStamps[0] as EncapsulatedTimeStamp).Value.X509Tsa;


                    // Certificvate de la TSA
                    Certificate certificate = new Certificate(x509TSA);


                    // Callers pass the chain built from CertificateValues, so the archive TSA is
                    // judged against the embedded certificates and CRLs. A null chain would switch
                    // the check to the current user's CA store.
                    if (chain == null)
                        x509TSAStatus = certificate.Verify(StoreName.CertificateAuthority, StoreLocation.CurrentUser, timestampDateTime);
                    else
                        x509TSAStatus = certificate.Verify(chain.ChainPolicy.ExtraStore, crlStore, timestampDateTime);
                }

                // Verifica si el status del certificado es otro y depende del status actual, diera la validez o no de la firma digital.
                if (status == SignatureAttributesStatus.Valid && x509TSAStatus != X509CertificateStatus.Valid)
                {
                    // The mapping matches the signature timestamp: TimeNotValid and Revoked give
                    // NotValid, and every other non-Valid certificate status gives Incomplete.
                    switch (x509TSAStatus)
                    {
                        case X509CertificateStatus.TimeNotValid:
                            status = SignatureAttributesStatus.NotValid;
                            break;
                        case X509CertificateStatus.Revoked:
                            status = SignatureAttributesStatus.NotValid;
                            break;
                        default:
                            status = SignatureAttributesStatus.Incomplete;
                            break;

                    }
                }

            }
            catch
            {
                // Keeps NotExist or BadFormat when they were already set; otherwise an exception
                // yields NotValid.
                if (status == SignatureAttributesStatus.Valid)
                    status = SignatureAttributesStatus.NotValid;
            }

            return status;
        }
        #endregion


        #region --- Certificate Values ----

        /// <summary>
        /// Verifica el nodo: Certificate Values y resive en variable byref: X509Certificates del nodo verficado.
        /// </summary>
        public SignatureStatus VerifyCertificateValues(SignedXml signature, ref X509Certificate2Collection certificates)
        {
            // Reports only whether the element could be read. No certificate in the collection is
            // checked here.
            SignatureStatus status = SignatureStatus.Valid;

            try
            {
                // The ref collection is replaced before anything is parsed. On failure the caller
                // therefore receives an empty or partly filled collection, never its old one.
                certificates = new X509Certificate2Collection();
                CertificateValuesProperty certificateValues = new CertificateValuesProperty();
                // Reads the first CertificateValues in the XAdES namespace. If the element is
                // absent, the null passed to LoadXml ends in the catch.
                certificateValues.LoadXml((XmlElement)signature.GetXml().GetElementsByTagName("CertificateValues", "http://uri.etsi.org/01903/v1.3.2#")[0]);

                // Each encapsulated certificate is added in document order. The XAdES-A Verify
                // later places them in a chain's extra store for the signer and TSA checks.
                foreach (EncapsulatedX509Certificate item in certificateValues.EncapsulatedX509Certificates)
                    certificates.Add(item.Value.X509Certificate2);

            }
            catch
            {
                // Unlike the timestamp checks, every exception here, including a missing element,
                // is BadFormat.
                status = SignatureStatus.BadFormat;
            }

            return status;

        }

        #endregion


        #region --- Revocation Values ---

        /// <summary>
        /// Verifica el nodo: RevocationValues y resive en variable byref: CRLCollection 
        /// </summary>
        public SignatureStatus VerifyRevocationValues(SignedXml signature, ref CRLCollection crls)
        {
            // Mirrors VerifyCertificateValues but collects CRLs, which the XAdES-A Verify uses as
            // its revocation store.
            SignatureStatus status = SignatureStatus.Valid;

            try
            {
                // The caller's ref CRL collection is replaced first, so even a failed read leaves
                // it as a new, possibly partial collection.
                crls = new CRLCollection();
                RevocationValuesProperty revocationValues = new RevocationValuesProperty();
                revocationValues.LoadXml((XmlElement)signature.GetXml().GetElementsByTagName("RevocationValues", "http://uri.etsi.org/01903/v1.3.2#")[0]);

                // Each encapsulated CRL value is copied into the collection in document order.
                foreach (EncapsulatedCRLValue item in revocationValues.CRLValues)
                    crls.Add(item.Value);

            }
            catch
            {
                // Any exception, including a missing RevocationValues element, reports BadFormat.
                status = SignatureStatus.BadFormat;
            }


            return status;
        }

        #endregion


        #region --- TimeStamp Valor de Sello de Tiempo ---
        /// <summary>
        /// Builds QualifyingProperties holding SignedProperties with SigningTime and
        /// SigningCertificate, then attaches it twice. It is appended to the document root, and it
        /// is also wrapped in a DataObject added to signedXml. Sign and Countersign later remove
        /// the root copy as the document's last child right after ComputeSignature, so nothing may
        /// be appended to the root between these calls.
        /// </summary>
        public bool AddXAdESSignedProperties(ref XmlDocument xmlDocument, ref SignedXml signedXml, DateTime signingTime, X509Certificate2 x509)
        {
            try
            {
                // Creacion del noodo qualifyingProperties target
                XmlElement qualifyingPropertiesElement = xmlDocument.CreateElement("xades", "QualifyingProperties", "http://uri.etsi.org/01903/v1.3.2#");

                // Target is "#" plus the signature Id, for example "#s2.v1".
                // QualifyingPropertiesStatus later requires exactly this value.
                XmlAttribute targetAttributte = xmlDocument.CreateAttribute(string.Empty, "Target", string.Empty);
                targetAttributte.Value = string.Format("#{0}", signedXml.Signature.Id);
                qualifyingPropertiesElement.Attributes.Append(targetAttributte);

                // This Object becomes the ds:Object of the signature that carries the qualifying
                // properties. Both Verify methods require exactly one Object.
                DataObject objectSignedProperties = new DataObject();

                // signedProperties
                XmlElement signedProperties = xmlDocument.CreateElement("xades", "SignedProperties", "http://uri.etsi.org/01903/v1.3.2#");

                // xmnls & id atributes
                XmlAttribute attribute = xmlDocument.CreateAttribute(string.Empty, "xmlns", "http://www.w3.org/2000/xmlns/");
                // SignedProperties gets a default namespace declaration for the XML-DSig
                // namespace. XmlDsigAddTimestampObject removes it again from the first child of
                // QualifyingProperties.
                attribute.Value = "http://www.w3.org/2000/09/xmldsig#";
                signedProperties.Attributes.Append(attribute);

                attribute = xmlDocument.CreateAttribute(string.Empty, "Id", string.Empty);
                // The Id is the signature Id plus ".sp", for example s2.v1.sp.
                // SignedPropertiesReference points at it as "#s2.v1.sp", which brings these
                // properties under the signature.
                attribute.Value = string.Format("{0}.sp", signedXml.Signature.Id);
                signedProperties.Attributes.Append(attribute);


                // Bloque signedSignatureProperites
                XmlElement signedSignatureProperties = xmlDocument.CreateElement("xades", "SignedSignatureProperties", "http://uri.etsi.org/01903/v1.3.2#");
                // SignedSignatureProperties is attached before it is filled, so the SigningTime
                // and SigningCertificate appended below land inside SignedProperties.
                signedProperties.AppendChild(signedSignatureProperties);


                // Cración del Signing Time

                // Hora local a UTC
                TimeZoneConverter timeZoneTo = new TimeZoneConverter();
                // The offset is the local time minus universal time. If the converter maps 10:00
                // local to 09:00 UTC, the offset is +1 h, or 3600 s, one of the two offsets
                // VerifySigningTime accepts.
                DateTime universalTime = timeZoneTo.ToUniversalTime(signingTime);

                SigningTimeProperty signingTimeProperty = new SigningTimeProperty("xades", signingTime, signingTime - universalTime);
                // Each property object builds its XML in its own context, so the element must be
                // imported into xmlDocument before it can be appended.
                signedSignatureProperties.AppendChild(xmlDocument.ImportNode(signingTimeProperty.GetXml(), true));


                // Creación del SigningCertificate
                SigningCertificateProperty signingCertificateProperty = new SigningCertificateProperty("xades", string.Empty);
                // Exactly one CertID, for the signer certificate, is added.
                // VerifySigningCertificate rejects any other count.
                signingCertificateProperty.AddCertID(new CertID(new Certificate(x509)));
                signedSignatureProperties.AppendChild(xmlDocument.ImportNode(signingCertificateProperty.GetXml(), true));


                // Add bloque a la firma
                qualifyingPropertiesElement.AppendChild(signedProperties);

                // Add bloque qualifyingproperties al Document Principal
                xmlDocument.DocumentElement.AppendChild(qualifyingPropertiesElement);

                // SelectNodes(".") yields a node list holding only the QualifyingProperties
                // element itself, so the Object wraps that element and not just its children.
                objectSignedProperties.Data = qualifyingPropertiesElement.SelectNodes(".");
                // From here the properties travel with signedXml. The root copy exists only until
                // the signature is computed.
                signedXml.AddObject(objectSignedProperties);

                return true;
            }
            catch
            {
                // Any failure reports false, and the callers turn that into
                // AddSignatureAttributeFailt.
                return false;
            }

        }
        #endregion

        #region --- AddObject -----
        /// <summary>
        /// Agregar el TimeStampo a la firma.
        /// </summary>
        public bool XmlDsigAddTimestampObject(XmlDocument xmlDocument, ref SignedXml signedXml, byte[] timetStamp)
        {
            // Called only after ComputeSignature. The unsigned block added here therefore lies
            // outside the data the SignedProperties reference covered.
            bool status = true;

            try
            {
                // Bloque UnsignedProperties
                XmlElement unsignedProperties = xmlDocument.CreateElement("xades", "UnsignedProperties", "http://uri.etsi.org/01903/v1.3.2#");
                // Builds UnsignedProperties, then UnsignedSignatureProperties, then
                // SignatureTimeStamp, in the XAdES layout that VerifySignatureTimeStamp searches
                // by tag name.
                XmlElement unsignedSignatureProperties = xmlDocument.CreateElement("xades", "UnsignedSignatureProperties", "http://uri.etsi.org/01903/v1.3.2#");
                unsignedProperties.AppendChild(unsignedSignatureProperties);

                // TimeStampo
                SignatureTimeStampProperty signatureTimeStampProperty = new SignatureTimeStampProperty("xades", string.Empty);
                // The raw bytes of the TSA response are wrapped as one encapsulated timestamp with
                // empty Id and encoding arguments.
                signatureTimeStampProperty.AddEncapsulatedTimeStamp(new EncapsulatedTimeStamp(string.Empty, string.Empty, new TimeStamp(timetStamp)));
                unsignedSignatureProperties.AppendChild(xmlDocument.ImportNode(signatureTimeStampProperty.GetXml(), true));

                // Add bloque a la firma
                XmlElement xmlElement = signedXml.GetXml();

                // The search runs on the element produced by signedXml.GetXml(), where the
                // DataObject added by AddXAdESSignedProperties holds QualifyingProperties. The
                // first match is taken.
                XmlNodeList objectsXml = xmlElement.GetElementsByTagName("QualifyingProperties", "http://uri.etsi.org/01903/v1.3.2#");

                // bloque de error analizado
                objectsXml[0].AppendChild(unsignedProperties);
                // FirstChild is SignedProperties. Its default namespace attribute, added in
                // AddXAdESSignedProperties, is removed here before the element is reloaded.
                objectsXml[0].FirstChild.Attributes.RemoveNamedItem("xmlns");

                // Reloading the edited element makes the unsigned block part of signedXml, which
                // Sign later serializes into the document.
                signedXml.LoadXml(xmlElement);
                return true;

            }
            catch
            {
                // Any exception, such as no QualifyingProperties being found, reports false, which
                // the callers map to AddSignatureAttributeFailt.
                status = false;
            }


            return status;
        }
        #endregion

        #region --- Certificate Tools ---

        /// <summary>
        /// Comprueba si una firma es XAdES-A
        /// </summary>
        public bool IsXAdESA(XmlElement signature)
        {
            // The checks are tried in order, and each later one runs only if the earlier ones
            // failed.
            bool XAdeS = true;

            XmlNodeList timestamps = signature.GetElementsByTagName("ArchiveTimeStamp", "http://uri.etsi.org/01903/v1.3.2#");
            // Exactly one ArchiveTimeStamp is enough to answer true; two or more count as not
            // found here.
            XAdeS = (timestamps != null && timestamps.Count == 1);


            if (XAdeS == false)
            {
                XmlNodeList certificates = signature.GetElementsByTagName("CertificateValues", "http://uri.etsi.org/01903/v1.3.2#");
                // Failing that, a single CertificateValues also answers true. A signature with
                // CertificateValues but no archive timestamp is therefore reported as XAdES-A.
                XAdeS = (certificates != null && certificates.Count == 1);
            }


            if (XAdeS == false)
            {
                XmlNodeList revocations = signature.GetElementsByTagName("RevocationValues", "http://uri.etsi.org/01903/v1.3.2#");
                // As a last resort, a single RevocationValues element also answers true.
                XAdeS = (revocations != null && revocations.Count == 1);
            }

            return XAdeS;
        }

        /// <summary>
        /// Sets up a chain policy only, without calling Build. Revocation checking is off, and the
        /// given certificates fill the extra store. The Verify methods then pass that extra store
        /// to Certificate.Verify. A null collection throws in the loop.
        /// </summary>
        public X509Chain ExtraStoreX509Chain(X509Certificate2 certificate, X509Certificate2Collection certificates)
        {
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;

            foreach (X509Certificate x509 in certificates)
                chain.ChainPolicy.ExtraStore.Add(x509);

            return chain;
        }
        #endregion

        #region --- Aplication tools ---

        /// <summary>
        /// Each byte becomes two upper-case hex digits followed by a space, and the trailing space
        /// is trimmed. For example, { 0x0A, 0xFF } gives "0A FF", and an empty array gives "".
        /// </summary>
        public static string ByteArrayToHexString(byte[] array)
        {
            StringBuilder hexString = new StringBuilder();

            foreach (byte b in array)
                hexString.Append(String.Format("{0:X2} ", b));

            return hexString.ToString().Trim();
        }

        /// <summary>
        /// Mono's SignedXml resolves no reference to a file ("Unable to resolve Uri"): the files, named from the
        /// current folder as the .NET Framework resolves them, are handed to it as streams, as Sign hands them.
        /// </summary>
        public void LoadReferenceFiles(SignedXml signedXml)
        {
            // Only references whose Uri does not start with "#" are touched, that is, file
            // references. An empty Uri throws in Substring.
            foreach (Reference reference in signedXml.SignedInfo.References)
            {
                if (reference.Uri.Substring(0, 1) != "#")
                {
                    // A read-only FileStream opened on the Uri path, relative to the current
                    // directory, is written into the private target field through reflection. This
                    // works only while the runtime's Reference keeps a field with this name;
                    // otherwise GetField returns null and SetValue throws, which the Verify
                    // callers turn into NotValid.
                    typeof(Reference).GetField("_refTarget", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(reference, new FileStream(reference.Uri, FileMode.Open, FileAccess.Read));
                    System.Reflection.FieldInfo targetType = typeof(Reference).GetField("_refTargetType", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    // The value is set from the number 0 converted to the field's own enum type,
                    // because that type is reached only through reflection here.
                    targetType.SetValue(reference, Enum.ToObject(targetType.FieldType, 0)); // ReferenceTargetType.Stream
                }
            }
        }

        public XmlDocument XmlDSigDocumentCreate()
        {
            XmlDocument xmlDocument = new XmlDocument();
            // Whitespace is preserved so that the text which is signed and later re-read keeps
            // identical canonical bytes.
            xmlDocument.PreserveWhitespace = true;

            // codificacion utf8.
            XmlDeclaration declaration = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmlDocument.AppendChild(declaration);

            // elemento de formato
            XmlElement root = xmlDocument.CreateElement("Envelope");
            // The new document has a bare "Envelope" root with no namespace. Sign appends the
            // finished signature under it.
            xmlDocument.AppendChild(root);

            return xmlDocument;
        }

        public XmlDocument XmlDSigDocumentLoad(string fileName)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.PreserveWhitespace = true;

            // Returns null when FileIO.FileXmlRead reports failure. In Sign and Countersign the
            // null then makes the SignedXml constructor fail, and the result is
            // CreateDocumentFailt.
            if (FileIO.FileXmlRead(ref xmlDocument, fileName) == false)
                return null;

            return xmlDocument;
        }

        public ArrayList XmlDSigReferences(XmlNodeList signatures)
        {
            ArrayList references = new ArrayList();

            // One SignedXml is reused. After the loop it holds either the signature that matched
            // or the last one loaded.
            SignedXml signedXml = new SignedXml();
            bool sw = false;


            foreach (XmlElement signature in signatures)
            {
                signedXml.LoadXml(signature);

                // A signature whose first reference Uri contains no "#" counts as a file
                // signature. Countersignatures, whose first reference is "#id", are passed over. A
                // signature with no references throws here, and the exception reaches the caller.
                sw = (signedXml.SignedInfo.References[0] as Reference).Uri.IndexOf("#") < 0;

                if (sw == true)
                    break;

            }

            // Returns every Uri of the matching signature, including the "#{Id}.sp" properties
            // reference. When no signature matched, or the list was empty, the result is an empty
            // list.
            if (sw)
                foreach (Reference reference in signedXml.SignedInfo.References)
                    references.Add(reference.Uri);


            return references;
        }

        public XmlNodeList XmlDSigSignatures(string fileName)
        {
            // file don exist
            if (FileIO.FileExists(fileName) == false)
                return null;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.PreserveWhitespace = true;

            if (FileIO.FileXmlRead(ref xmlDocument, fileName) == false)
                return null;

            // Returns null for a missing or unreadable file, and otherwise every ds:Signature
            // element, including nested countersignatures.
            return xmlDocument.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#");

        }

        public XmlNodeList XmlDSigSignatures(XmlDocument document)
        {
            // Same lookup on an already loaded document. This overload does no file or null check.
            return document.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#");
        }

        public int SignatureVersion(SignedXml signature)
        {
            // Stays -1 when the Id is null, has no ".", or has no number after its first
            // character.
            int version = -1;

            try
            {
                string[] separator = { "." };
                string[] output = signature.Signature.Id.Split(separator, StringSplitOptions.None);

                // Whit version
                version = Convert.ToInt32(output[1].Substring(1));
            }
            catch
            {
                version = -1;
            }
            return version;
        }

        /// <summary>
        /// LoadXml runs outside the try, so a malformed signature throws to the caller. Only the
        /// version parse falls back to -1.
        /// </summary>
        public string XmlDSigSignatureInfo(XmlElement signature, ref Reference[] references, ref int version)
        {
            SignedXml signedXml = new SignedXml();
            signedXml.LoadXml(signature);
            // The references are copied into a fresh array, so the caller gets the same Reference
            // objects without the SignedXml.
            references = new Reference[signedXml.Signature.SignedInfo.References.Count];

            for (int i = 0; i < signedXml.Signature.SignedInfo.References.Count; i++)
            {
                // References
                references[i] = (Reference)signedXml.Signature.SignedInfo.References[i];
            }


            try
            {
                string[] separator = { "." };
                string[] output = signedXml.Signature.Id.Split(separator, StringSplitOptions.None);


                // rest version number
                version = Convert.ToInt32(output[1].Substring(1));
            }
            catch
            {
                version = -1;
            }
            return signedXml.Signature.Id;
        }

        public int UniqueSignatureId(XmlDocument doc)
        {
            int count = 1;

            // The pre-increment in the test and the increment in the body advance count by two per
            // round. Starting from 1, the first test is for "s2.v1". If that Id is absent the
            // result is 2; if it is present the next test is for "s4.v1", and so on. The text is
            // compared case-insensitively and must appear in double quotes, as an attribute value
            // does in OuterXml.
            while (doc.OuterXml.ToUpper().Contains(String.Format("\"s{0}.v1\"", ++count).ToUpper()))
                count++;
            return count;

        }

        public Reference SignedPropertiesReference(SignedXml signedXml)
        {
            // The reference carries only Uri, Type and Id. Its transforms and digest method are
            // whatever Reference uses by default.
            Reference reference = new Reference();
            // The Uri "#{Id}.sp" must match the Id that AddXAdESSignedProperties gave
            // SignedProperties, for example "#s2.v1.sp". The reference's own Id becomes
            // "s2.v1.rsp".
            reference.Uri = string.Format("#{0}.sp", signedXml.Signature.Id);
            reference.Type = "http://uri.etsi.org/01903#SignedProperties";
            reference.Id = string.Format("{0}.rsp", signedXml.Signature.Id);
            return reference;
        }

        /// <summary>
        /// Crea el id del noodo que contien el valor de al firma firma.
        /// </summary>
        /// <param name="signature"></param>
        public void SetSignatureValueId(ref SignedXml signature)
        {
            // The signature XML is copied into a separate document so that an attribute can be
            // added and the result reloaded into the same SignedXml instance.
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(signature.GetXml().OuterXml);

            // Creamos el id de Signature Value
            XmlAttribute attribute = xmlDocument.CreateAttribute("Id");
            // The SignatureValue Id is the signature Id plus ".sv", for example s2.v1.sv.
            // VerifySignatureValueId expects exactly this form.
            attribute.Value = string.Format("{0}.sv", signature.Signature.Id);

            // Only the first ds:SignatureValue is tagged. A signature XML without one throws, and
            // the exception reaches the caller.
            XmlNodeList xml = xmlDocument.GetElementsByTagName("SignatureValue", "http://www.w3.org/2000/09/xmldsig#");
            (xml[0] as XmlElement).Attributes.Append(attribute);

            // LoadXml replaces the content of the caller's SignedXml. The object passed by ref
            // stays the same instance.
            signature.LoadXml(xmlDocument.DocumentElement);
        }

        public string GetSignatureValueId(SignedXml signature)
        {
            try
            {
                XmlElement signatureValue = (XmlElement)signature.GetXml().GetElementsByTagName("SignatureValue", "http://www.w3.org/2000/09/xmldsig#")[0];
                // A missing SignatureValue or a missing Id attribute throws, and the catch returns
                // an empty string.
                return signatureValue.Attributes.GetNamedItem("Id").Value;
            }
            catch
            {
                return string.Empty;
            }


        }

        public bool VerifySignatureValueId(XmlNodeList signatures)
        {
            bool result = true;

            try
            {
                SignedXml signedXml;
                foreach (XmlElement signature in signatures)
                {
                    signedXml = new SignedXml();
                    signedXml.LoadXml(signature);

                    // Compares case-insensitively. Id s2.v1 requires "s2.v1.sv", and a
                    // SignatureValue without an Id gives "" and fails.
                    result = (string.Format("{0}.sv", signedXml.Signature.Id).ToUpper() == GetSignatureValueId(signedXml).ToUpper());

                    // Stops at the first mismatch. An empty list leaves the result true, and any
                    // exception makes it false.
                    if (result == false)
                        break;
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }
        #endregion


        #region --- Firma y contrafirma código TimeStamp Univ ---
        /// <summary>
        /// Creates a new document for SignatureType.Signature and otherwise loads the file. It
        /// signs the listed files and its own SignedProperties, optionally attaches a TSA
        /// timestamp, and appends the signature to the document root. The status records the first
        /// step that failed. The document ref is reassigned at the start, so the caller sees the
        /// new document even when a later step fails.
        /// </summary>
        public SignProcessStatus Sign(ref XmlDocument document, string file, X509Certificate2 x509, RSACryptoServiceProvider signerRSACryptoServiceProvider, SignatureType signatureType, ArrayList references, ArrayList ntpServers, bool signatureWithTimeStamp, WebProxy proxy, string tsaPolicy, string tsaAddress, int tsaAuthorize, X509Certificate2 tsaX509Authorizing, bool tsaUseProxy)
        {
            SignProcessStatus status = SignProcessStatus.Valid;
            SignedXml signedXml = null;
            TimeStamp timestamp = null;
            long nonce = 0;

            try
            {
                // Carga el documento
                document = ((signatureType == SignatureType.Signature) ? XmlDSigDocumentCreate() : XmlDSigDocumentLoad(file));

                // Crea la firma
                signedXml = new SignedXml(document);
                // Exclusive canonicalization with comments is used here. The timestamp hash below
                // and VerifySignatureTimeStamp use the same transform.
                signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NWithCommentsTransformUrl;
                // The Id is taken from UniqueSignatureId, so the first signature in a document is
                // "s2.v1". Every derived Id (.sp, .rsp, .r{n}, .sv) depends on it, which is why it
                // is set before any of them are built.
                signedXml.Signature.Id = string.Format("s{0}.v1", UniqueSignatureId(document)); // Crea por primera vez la firma

                // Recoger el signng time
                DateTime signingTime = new DateTime();

                // An unreachable NTP source stops the signature before any XML is built, because
                // signing time is mandatory.
                if (!GetSigningTimeValue(ntpServers, ref signingTime))
                {
                    status =  SignProcessStatus.GetSigningTimeFailt;
                }

                // Calcular el valores del identificador de la firma y Añade las propiedades de la firma
                if (status == SignProcessStatus.Valid && !AddXAdESSignedProperties(ref document, ref signedXml, signingTime, x509))
                {
                    status =  SignProcessStatus.AddSignatureAttributeFailt;
                }

                if (status == SignProcessStatus.Valid)
                {
                    // Each entry must be a string. Entries starting with "#" are skipped here, so
                    // only file paths become references.
                    foreach (string uri in references)
                    {
                        if (uri.Substring(0, 1) != "#") // firma con la dirección de un archivo.
                        {
                            // The stream is opened now, and its bytes are digested during
                            // ComputeSignature. A missing file throws, and the catch reports
                            // CreateDocumentFailt.
                            FileStream fileStream = new FileStream(uri, FileMode.Open, FileAccess.Read);

                            Reference reference = new Reference(fileStream);
                            // Type and Uri come from the FileIO helpers, and Uri is the value that
                            // LoadReferenceFiles later opens relative to the current directory.
                            reference.Type = FileIO.FileMimeType(uri);
                            reference.Uri = FileIO.FileName(uri);
                            // The reference Id counts references already added. The first file of
                            // "s2.v1" becomes "s2.v1.r1" and the second "s2.v1.r2".
                            reference.Id = string.Format("{0}.r{1}", signedXml.Signature.Id, signedXml.Signature.SignedInfo.References.Count + 1);

                            signedXml.AddReference(reference);
                        }
                    }

                    // Add Node References
                    signedXml.AddReference(SignedPropertiesReference(signedXml));
                }


                // cargar keyInfo
                if (status == SignProcessStatus.Valid)
                {
                    KeyInfo keyInfo = new KeyInfo();
                    // EndCertOnly places only the signer certificate in KeyInfo. Both Verify
                    // methods read just the first X509Data clause and require exactly one
                    // certificate in it.
                    keyInfo.AddClause(new KeyInfoX509Data(x509, X509IncludeOption.EndCertOnly));
                    signedXml.KeyInfo = keyInfo;
                }
            }
            catch 
            {
                // Any exception from loading through key info reports CreateDocumentFailt,
                // whichever step threw.
                status = SignProcessStatus.CreateDocumentFailt;
            }

            // Se asigna el certificado con la clave privada.
            if (status == SignProcessStatus.Valid)
            {
                try
                {
                    // The provider must hold the private key matching x509. Assigning it is kept
                    // separate so that its failure maps to its own status, SetCspHandlerFailt.
                    signedXml.SigningKey = signerRSACryptoServiceProvider;
                }
                catch
                {
                    status = SignProcessStatus.SetCspHandlerFailt;
                }
            }

            // Calcula la firma.
            if (status == SignProcessStatus.Valid)
            {
                try
                {
                    // After the signature is computed, the document's last child, which is the
                    // temporary QualifyingProperties that AddXAdESSignedProperties appended to the
                    // root, is removed. Its copy lives on in the signature's Object. The
                    // SignatureValue Id is then added, and SetSignatureValueId reloads signedXml.
                    signedXml.ComputeSignature();

                    // Quita del documento el bloque QualifyingProperties temporal
                    document.DocumentElement.RemoveChild(document.DocumentElement.LastChild);

                    // Creacion del ID de signature Value;
                    SetSignatureValueId(ref signedXml);
                }
                catch
                {
                    if (status == SignProcessStatus.Valid)
                        status = SignProcessStatus.SignFailt;
                }
            }

            // TimeStamp
            if (status == SignProcessStatus.Valid)
            {
                // TimeStamp
                if (signatureWithTimeStamp)
                {
                    try
                    {
                        // Get Data
                        Byte[] dataHash = SignatureTimeStampProperty.SignatureValueHash(signedXml.GetXml(), new XmlDsigExcC14NWithCommentsTransform(), false);

                        // A null hash stops the timestamp request and gives SignatureHashFailt.
                        if (dataHash == null)
                            status = SignProcessStatus.SignatureHashFailt;


                        // TimeStamp
                        if (status == SignProcessStatus.Valid)
                        {

                            // The current tick count serves as the nonce. The TSA must echo it
                            // back, and a check further down rejects a response carrying any other
                            // value.
                            nonce = System.DateTime.Now.Ticks;
                            // The request carries the hash, the policy and the nonce, and the same
                            // algorithm identifier string is used for the optional request
                            // signature.
                            timestamp = new TimeStamp("1.3.14.3.2.26", dataHash, tsaPolicy, nonce, true);

                            // Self Authorizing TSA
                            switch (tsaAuthorize)
                            {
                                // With tsaAuthorize 1 the request is signed with the signer
                                // certificate, and with 2 it is signed with tsaX509Authorizing.
                                // Any other value sends it unsigned.
                                case 1:
                                    // User Certificate  authorization
                                    if (timestamp.SignRequest(x509, "1.3.14.3.2.26") == false)
                                        status =  SignProcessStatus.SignRequestFailt;
                                    break;
                                case 2:
                                    // TSA Certificate authorization
                                    if (timestamp.SignRequest(tsaX509Authorizing, "1.3.14.3.2.26") == false)
                                        status = SignProcessStatus.SignRequestFailt;
                                    break;
                            }
                        }

                        // get response
                        if (status == SignProcessStatus.Valid)
                        {
                            // When the TSA is not to use the proxy, a new WebProxy with no address
                            // replaces the one passed in.
                            proxy = (tsaUseProxy) ? proxy : new WebProxy();

                            // A failed request to tsaAddress gives GetResponseFailt and leaves the
                            // signature without a timestamp.
                            if (timestamp.GetResponse(tsaAddress, proxy) == false)
                                status = SignProcessStatus.GetResponseFailt;
                        }


                        // The response itself is checked before its status or nonce is read.
                        if (status == SignProcessStatus.Valid && timestamp.VerifyResponse() == false) 
                            status = SignProcessStatus.ResponseVerificationFailt;


                        // signature
                        if (status == SignProcessStatus.Valid)
                        {
                            // Only Granted and GrantedWithMods responses go on. Every other PKI
                            // status gives ResponseBadStatus.
                            if (timestamp.Response.status.status == PkiStatus.Granted || timestamp.Response.status.status == PkiStatus.GrantedWithMods)
                            {
                                // A nonce that differs from the one sent also gives
                                // ResponseBadStatus.
                                if (nonce == timestamp.Response.tstInfo.nonce)
                                {
                                    // X509 Sign Certificate
                                    X509Type certificateType = new Certificate(x509).Type.Value;

                                    // X509 TSA Certificate
                                    X509Type tsaCertificateType = new Certificate(timestamp.X509Tsa).Type.Value;

                                    // A qualified signer certificate needs a TSA certificate typed
                                    // QualifiedTSA, while other signer types accept any TSA.
                                    // Failing this returns at once, and the document keeps no
                                    // trace of the new signature because QualifyingProperties was
                                    // already removed.
                                    if (certificateType == X509Type.Qualified && tsaCertificateType != X509Type.QualifiedTSA )
                                    {
                                        status = SignProcessStatus.NotQualifiedTimeStamp;
                                        return status;
                                    }

                                    // The raw response bytes become the SignatureTimeStamp. A
                                    // failure returns at once without appending the signature.
                                    if (XmlDsigAddTimestampObject(document, ref signedXml, timestamp.Response.rawData) == false)
                                    {
                                        status = SignProcessStatus.AddSignatureAttributeFailt;
                                        return status;
                                    }

                                }
                                else
                                    status =  SignProcessStatus.ResponseBadStatus;
                            }
                            else
                                status =  SignProcessStatus.ResponseBadStatus;

                        }

                    }
                    catch 
                    {
                        // Failures inside the timestamp step that were not mapped earlier, such as
                        // an exception from the TSA client, end as SignFailt.
                        if (status == SignProcessStatus.Valid)
                            status = SignProcessStatus.SignFailt;
                    }
                }
            }

            // añade la firma al documento
            if (status == SignProcessStatus.Valid)
            {
                try
                {
                    // GetXml now includes the reloaded SignatureValue Id and any unsigned
                    // timestamp block.
                    XmlElement firma = signedXml.GetXml();

                    // Follows the last child three levels down. With the layout this class builds,
                    // that is Signature, then Object, then QualifyingProperties, then its last
                    // block: SignedProperties, or UnsignedProperties once a timestamp was added.
                    XmlNode signature = firma.LastChild.LastChild.LastChild;

                    // Removes a namespace declaration named "xmlns" from that block, if it has
                    // one. When it is absent, RemoveNamedItem simply returns null.
                    signature.Attributes.RemoveNamedItem("xmlns");

                    // The signature is imported into the target document and appended as the
                    // root's last child, next to any earlier signatures.
                    document.DocumentElement.AppendChild(document.ImportNode(firma, true));
                }
                catch 
                {
                    // Any failure while building or importing reports AddSignatureFailt, and the
                    // document keeps no new signature.
                    status = SignProcessStatus.AddSignatureFailt;
                }
            }


            return status;
        }


        /// <summary>
        /// Permite contrafirmar una firma dada.
        /// </summary>
        /// <param name="document">documento de firma.</param>
        /// <param name="file">archivo firmado.</param>
        /// <param name="x509">certificado del firmante.</param>
        public SignProcessStatus Countersign(ref XmlDocument document, string file, X509Certificate2 x509, RSACryptoServiceProvider rsaCryptoServiceProvider, SignatureType signatureType, ArrayList references, ArrayList ntpServers, bool signatureWithTimeStamp, WebProxy proxy, string tsaPolicy, string tsaAddress, int tsaAuthorize, X509Certificate2 tsaX509Authorizing, bool tsaUseProxy)
        {
            // Runs the same steps as Sign, but signs other signatures instead of files. Each entry
            // in references is an Id of a signature already in the loaded document.
            SignProcessStatus status = SignProcessStatus.Valid;
            SignedXml signedXml = null;
            TimeStamp timestamp = null;
            long nonce = 0;

            try
            {
                // Carga el documento
                document = ((signatureType == SignatureType.Signature) ? XmlDSigDocumentCreate() : XmlDSigDocumentLoad(file));

                // Crea la firma
                signedXml = new SignedXml(document);
                // Same canonicalization and Id scheme as Sign. A countersignature of a document
                // holding "s2.v1" becomes "s4.v1" under UniqueSignatureId.
                signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NWithCommentsTransformUrl;
                signedXml.Signature.Id = string.Format("s{0}.v1", UniqueSignatureId(document)); // Crea por primera vez la firma

                // Recoger el signng time
                DateTime signingTime = new DateTime();

                // As in Sign, no signing time means no countersignature.
                if (!GetSigningTimeValue(ntpServers, ref signingTime))
                {
                    status = SignProcessStatus.GetSigningTimeFailt;
                }

                // Calcular el valores del identificador de la firma y Añade las propiedades de la firma
                if (status == SignProcessStatus.Valid && !AddXAdESSignedProperties(ref document, ref signedXml, signingTime, x509))
                {
                    status = SignProcessStatus.AddSignatureAttributeFailt;
                }

                if (status == SignProcessStatus.Valid)
                {
                    // Unlike Sign, every entry is used, with no "#" check, and each entry must be
                    // a bare Id without "#".
                    foreach (string uri in references)
                    {
                        // cofirms
                        Reference reference = new Reference();
                        // The reference type marks the target as a countersigned signature.
                        reference.Type = "http://uri.etsi.org/01903#CountersignedSignature";

                        // The Id is prefixed with "#", so "s2.v1" becomes "#s2.v1". During
                        // ComputeSignature it must resolve to an element in the loaded document
                        // carrying that Id.
                        reference.Uri = string.Format("#{0}", uri);

                        // Numbering follows Sign: the first countersigned target of "s4.v1" gets
                        // the reference Id "s4.v1.r1".
                        reference.Id = string.Format("{0}.r{1}", signedXml.Signature.Id, signedXml.Signature.SignedInfo.References.Count + 1);
                        signedXml.AddReference(reference);
                    }

                    // Add Node References
                    signedXml.AddReference(SignedPropertiesReference(signedXml));
                }

                // cargar keyInfo
                if (status == SignProcessStatus.Valid)
                {
                    KeyInfo keyInfo = new KeyInfo();
                    // Only the countersigner's certificate is included, as in Sign.
                    keyInfo.AddClause(new KeyInfoX509Data(x509, X509IncludeOption.EndCertOnly));
                    signedXml.KeyInfo = keyInfo;
                }

            }
            catch 
            {
                // An exception anywhere in this block, including a null document from
                // XmlDSigDocumentLoad, reports CreateDocumentFailt.
                status = SignProcessStatus.CreateDocumentFailt;
            }

            // Se asigna el certificado con la clave privada.
            if (status == SignProcessStatus.Valid)
            {
                try
                {
                    // The key must match x509, or the later check against the KeyInfo certificate
                    // fails.
                    signedXml.SigningKey = rsaCryptoServiceProvider;

                }
                catch 
                {
                    status= SignProcessStatus.SetCspHandlerFailt;
                }
            }

            // Calcula la firma.
            if (status == SignProcessStatus.Valid)
            {
                try
                {
                    // Computes the countersignature, removes the temporary QualifyingProperties
                    // from the root, and tags SignatureValue, in the same order as Sign.
                    signedXml.ComputeSignature();

                    // Quita del documento el bloque QualifyingProperties temporal
                    document.DocumentElement.RemoveChild(document.DocumentElement.LastChild);


                    // Creacion del ID de signature Value;
                    SetSignatureValueId(ref signedXml);

                }
                catch
                {
                    if (status == SignProcessStatus.Valid)
                        status = SignProcessStatus.SignFailt;
                }
            }

            // TimeStamp
            if (status == SignProcessStatus.Valid)
            {
                // TimeStamp
                if (signatureWithTimeStamp)
                {
                    try
                    {
                        // Get Data
                        Byte[] dataHash = SignatureTimeStampProperty.SignatureValueHash(signedXml.GetXml(), new XmlDsigExcC14NWithCommentsTransform(), false);
                        
                        // The timestamp covers the countersignature's own value, hashed as in
                        // Sign.
                        if (dataHash == null)
                            status = SignProcessStatus.SignatureHashFailt;


                        // TimeStamp
                        if (status == SignProcessStatus.Valid)
                        {
                            // The nonce again comes from the current ticks and must be echoed back
                            // by the TSA.
                            nonce = System.DateTime.Now.Ticks;
                            timestamp = new TimeStamp("1.3.14.3.2.26", dataHash, tsaPolicy, nonce, true);

                            // Self Authorizing TSA
                            switch (tsaAuthorize)
                            {
                                // The same authorization choices apply: 1 signs with the
                                // countersigner certificate, 2 with the TSA authorizing
                                // certificate, and any other value sends the request unsigned.
                                case 1:
                                    // User Certificate  authorization
                                    if (timestamp.SignRequest(x509, "1.3.14.3.2.26") == false)
                                        status = SignProcessStatus.SignRequestFailt;
                                    break;
                                case 2:
                                    // TSA Certificate authorization
                                    if (timestamp.SignRequest(tsaX509Authorizing, "1.3.14.3.2.26") == false)
                                        status = SignProcessStatus.SignRequestFailt;
                                    break;
                            }
                        }
                            

                        // get response
                        if (status == SignProcessStatus.Valid)
                        {
                            // Without tsaUseProxy a new, addressless WebProxy is used for the
                            // request.
                            proxy = (tsaUseProxy) ? proxy : new WebProxy();

                            if (timestamp.GetResponse(tsaAddress, proxy) == false)
                                status = SignProcessStatus.GetResponseFailt;
                        }


                        // The response must verify before its status is inspected.
                        if (status == SignProcessStatus.Valid && timestamp.VerifyResponse() == false)
                            status = SignProcessStatus.ResponseVerificationFailt;


                        // signature
                        if (status == SignProcessStatus.Valid)
                        {
                            // Statuses other than Granted and GrantedWithMods, or a nonce
                            // mismatch, give ResponseBadStatus.
                            if (timestamp.Response.status.status == PkiStatus.Granted || timestamp.Response.status.status == PkiStatus.GrantedWithMods)
                            {
                                if (nonce == timestamp.Response.tstInfo.nonce)
                                {

                                    // X509 Sign Certificate
                                    X509Type certificateType = new Certificate(x509).Type.Value;

                                    // X509 TSA Certificate
                                    X509Type tsaCertificateType = new Certificate(timestamp.X509Tsa).Type.Value;

                                    // A qualified countersigner requires a QualifiedTSA timestamp,
                                    // and failing that check returns at once without appending
                                    // anything.
                                    if (certificateType == X509Type.Qualified && tsaCertificateType != X509Type.QualifiedTSA)
                                    {
                                        status = SignProcessStatus.NotQualifiedTimeStamp;
                                        return status;
                                    }

                                    // Adds the timestamp as unsigned properties. If that fails,
                                    // the method returns at once and the document is left without
                                    // this countersignature.
                                    if (XmlDsigAddTimestampObject(document, ref signedXml, timestamp.Response.rawData) == false)
                                    {
                                        status = SignProcessStatus.AddSignatureAttributeFailt;
                                        return status;
                                    }

                                }
                                else
                                    status = SignProcessStatus.ResponseBadStatus;
                            }
                            else
                                status = SignProcessStatus.ResponseBadStatus;

                        }
                    }
                    catch 
                    {
                        // Unexpected exceptions in the timestamp step become SignFailt.
                        if (status == SignProcessStatus.Valid)
                            status = SignProcessStatus.SignFailt;
                    }
                }
            }

            // añade la firma al documento
            if (status == SignProcessStatus.Valid)
            {
                try
                {
                    // The countersignature is serialized, cleaned of its block's xmlns attribute
                    // and appended to the root, as in Sign. It is not nested inside the signature
                    // it countersigns.
                    XmlElement firma = signedXml.GetXml();

                    XmlNode signature = firma.LastChild.LastChild.LastChild;

                    signature.Attributes.RemoveNamedItem("xmlns");

                    document.DocumentElement.AppendChild(document.ImportNode(firma, true));
                }
                catch 
                {
                    status = SignProcessStatus.AddSignatureFailt;
                }
            }

            return status;
        }





        #endregion

        #region--- Verificación ---

        /// <summary>
        /// Comprueba una firma veirficando la existencia de atribut
        /// </summary>
        public SignatureStatus Verify(XmlElement signatureElement, ref FormMain.SignatureInfo signatureInfo )
        {
            // Checks a signature that has no archive data. Each check leaves its detail in
            // signatureInfo, while the returned status reflects the key info, the structure,
            // SigningCertificate, the cryptographic check and the signer certificate status.
            SignatureStatus status = SignatureStatus.Valid;
 
            SignedXml signedXml = new SignedXml();

            try
            {                
                // Inicialización de las fechas para los atributos de la firma XAdES
                signatureInfo.signingTime = signatureInfo.signingTimeUtc = signatureInfo.timestampDateTime = signatureInfo.timestampDateTimeUtc = new DateTime(1900, 01, 01, 00, 00, 00);


                // Genera una SignedXml a partir del codigo XmlElement, verifica las reguals basicas de la firma y recupera los datos de la firma.
                signedXml.LoadXml(signatureElement);

                // Recuperar el certificado
                if (signedXml.KeyInfo.Count == 0)
                    status = SignatureStatus.BadFormat;

                // Only the first KeyInfo clause is examined, because both paths through the body
                // break.
                foreach (KeyInfoClause keyInfoClause in signedXml.KeyInfo)
                {
                    KeyInfoX509Data keyInfoX509Data = keyInfoClause as KeyInfoX509Data;

                    // The clause must be X509Data with exactly one certificate, which is what Sign
                    // writes with EndCertOnly. A clause carrying a chain of two certificates falls
                    // through to BadFormat.
                    if (keyInfoX509Data != null && keyInfoX509Data.Certificates.Count == 1)
                    {
                        signatureInfo.x509 = (X509Certificate2)keyInfoX509Data.Certificates[0];

                        try
                        {
                            // A certificate whose public key cannot be read is BadFormat.
                            if (signatureInfo.x509.PublicKey == null)
                                status = SignatureStatus.BadFormat;
                        }
                        catch
                        {
                            status = SignatureStatus.BadFormat;
                        }


                        break;

                    }

                    // Reached when the first clause is not usable X509Data, for example a KeyValue
                    // clause.
                    status = SignatureStatus.BadFormat;
                    break;
                }


                // Verifica las especificaciones del elemento Xades (ObjectList)
                if (signedXml.Signature.ObjectList.Count == 1)
                {
                    // The single Object must be a well-formed QualifyingProperties. Its detailed
                    // status is kept in objectStatus, and any failure turns the overall status
                    // into BadFormat.
                    signatureInfo.objectStatus = QualifyingPropertiesStatus(signedXml);

                    if (signatureInfo.objectStatus != SignatureAttributesStatus.Valid)
                        status = SignatureStatus.BadFormat;
                }
                else
                {
                    // No Object, or several, is recorded as BadStructure.
                    signatureInfo.objectStatus = SignatureAttributesStatus.BadStructure;
                    status = SignatureStatus.BadFormat;
                }

                // signingCertificate verification
                if (status == SignatureStatus.Valid)
                    status = VerifySigningCertificate(signedXml, signatureInfo.x509, ref signatureInfo.signingCertificateHashAlghoritm, ref signatureInfo.signingCertificateHash);        


                // verifica el signing time
                if (status == SignatureStatus.Valid)
                {
                    // The signing-time result is stored, but it does not change the overall
                    // status. The certificate is judged at signing time unless a valid timestamp
                    // overrides that.
                    signatureInfo.signingTimeStatus = VerifySigningTime(signedXml, ref signatureInfo.signingTime, ref signatureInfo.signingTimeUtc);
                    signatureInfo.verificationOnSigningTime = true;
                }




                // verifica la signature timestamp, depende de la lectura de los certificados X509TSA
                if (status == SignatureStatus.Valid)
                {
                    // A null chain and null CRLs make the TSA certificate be checked against the
                    // current user's store. Only a Valid timestamp moves the certificate check to
                    // the timestamp time; NotExist or NotValid keep signing time and leave the
                    // overall status unchanged.
                    signatureInfo.timeStampStatus = VerifySignatureTimeStamp(signatureElement, null, null, ref signatureInfo.timestampDateTime, ref signatureInfo.timestampDateTimeUtc, ref signatureInfo.x509TSA, ref signatureInfo.x509TSAStatus);

                    // verificas el elemento xades:SingatureTimeStamp
                    if (signatureInfo.timeStampStatus == SignatureAttributesStatus.Valid )
                        signatureInfo.verificationOnSigningTime = false;
                }

                // Añade la lista de referencias.
                signatureInfo.references = signedXml.SignedInfo.References;
            }
            catch
            {
                // Any exception up to here, for example from LoadXml, makes the whole signature
                // NotValid.
                status = SignatureStatus.NotValid;
            }

            // comprobando la firma de la firma.
            if (status == SignatureStatus.Valid)
            {
                try
                {
                    // valores posible == SignatureStatus.Valid
                    LoadReferenceFiles(signedXml);
                    // Referenced files are attached as streams first. The true flag checks only
                    // the signature value and references against the certificate's key; the
                    // certificate itself is judged below.
                    status = (signedXml.CheckSignature(signatureInfo.x509, true)) ? SignatureStatus.Valid : SignatureStatus.NotValid;

                }
                catch (System.Exception)
                {
                    if (status == SignatureStatus.Valid)
                        status = SignatureStatus.NotValid;
                }
            }

            // verifica el certificado
            if (status == SignatureStatus.Valid)
            {
                Certificate certificate = new Certificate(signatureInfo.x509);
                // Chooses the time at which the certificate is judged: signing time, or the
                // timestamp time when a valid signature timestamp was found. The check runs
                // against the current user's intermediate CA store.
                signatureInfo.x509Status = certificate.Verify(StoreName.CertificateAuthority, StoreLocation.CurrentUser, (signatureInfo.verificationOnSigningTime) ? signatureInfo.signingTime : signatureInfo.timestampDateTime);


                // SignatureNotValid, ChainTimeNotValid, TimeNotValid and Revoked give NotValid.
                // Any other status, for instance a missing CRL, gives Incomplete.
                switch (signatureInfo.x509Status)
                {
                    case X509CertificateStatus.SignatureNotValid:
                        status = SignatureStatus.NotValid;
                        break;
                    case X509CertificateStatus.ChainTimeNotValid:
                        status = SignatureStatus.NotValid;
                        break;
                    case X509CertificateStatus.Valid:
                        status = SignatureStatus.Valid;
                        break;
                    case X509CertificateStatus.TimeNotValid:
                        status = SignatureStatus.NotValid;
                        break;
                    case X509CertificateStatus.Revoked:
                        status = SignatureStatus.NotValid;
                        break;
                    default:
                        status = SignatureStatus.Incomplete;
                        break;
                }
            }

            return status;
        }
        #endregion


        #region -- XADES-A ---

        /// <summary>
        /// Verificación de XAdES-A.
        /// </summary>
        /// <param name="signatureElement">Elemento XmlElement que corresponde a la firma a verificar.</param>
        /// <returns>Estado de validación de la firma.</returns>
        public SignatureStatus Verify(string path, XmlDocument document, XmlElement signatureElement, ref FormMain.SignatureInfo signatureInfo)
        {
            // Verifies a XAdES-A signature from the embedded evidence only. The signer and TSA
            // certificates are judged against the CertificateValues certificates and
            // RevocationValues CRLs, and the archive timestamp is checked last. The path and
            // document are passed through to the archive timestamp check.
            SignatureStatus status = SignatureStatus.Valid;
            SignedXml signedXml = new SignedXml();
            // Filled by VerifyCertificateValues and used to build both chains, for the signer and
            // for the TSA.
            X509Certificate2Collection x509Certificate2Collection = null; 
            
            
            try
            {

                // Inicialización de los atributos
                signatureInfo.signingTime = signatureInfo.signingTimeUtc = signatureInfo.timestampDateTime = signatureInfo.timestampDateTimeUtc = signatureInfo.archiveTimeStampDateTime = signatureInfo.archiveTimeStampDateTimeUtc = new DateTime(1900, 01, 01, 00, 00, 00);


                // Genera una SignedXml a partir del codigo XmlElement, verifica las reguals basicas de la firma y recupera los datos de la firma.
                signedXml.LoadXml(signatureElement);

                // Recuperar el certificado
                if (signedXml.KeyInfo.Count == 0)
                    status = SignatureStatus.BadFormat;

                foreach (KeyInfoClause keyInfoClause in signedXml.KeyInfo)
                {
                    KeyInfoX509Data keyInfoX509Data = keyInfoClause as KeyInfoX509Data;

                    if (keyInfoX509Data != null && keyInfoX509Data.Certificates.Count == 1)
                    {
                        signatureInfo.x509 = (X509Certificate2)keyInfoX509Data.Certificates[0];

                        try
                        {
                            if (signatureInfo.x509.PublicKey == null)
                                status = SignatureStatus.BadFormat;
                        }
                        catch
                        {
                            status = SignatureStatus.BadFormat;
                        }


                        break;

                    }

                    status = SignatureStatus.BadFormat;
                    break;
                }






                // Verifica las especificaciones del elemento Xades (ObjectList)
                if (signedXml.Signature.ObjectList.Count == 1)
                {
                    // SingnedXml.Signature.ObjectList[0] ES el elemento QualifyingProperties
                    signatureInfo.objectStatus = QualifyingPropertiesStatus(signedXml);

                    if (signatureInfo.objectStatus != SignatureAttributesStatus.Valid)
                        status = SignatureStatus.BadFormat;
                }
                else
                {
                    signatureInfo.objectStatus = SignatureAttributesStatus.BadStructure;
                    status = SignatureStatus.BadFormat;
                }

                // signingCertificate verification
                if (status == SignatureStatus.Valid)
                {
                    // Same SigningCertificate check as the basic Verify. Its BadFormat or NotValid
                    // result becomes the overall status.
                    status = VerifySigningCertificate(signedXml, signatureInfo.x509, ref signatureInfo.signingCertificateHashAlghoritm, ref signatureInfo.signingCertificateHash);
                }

                // verifica CertificateValues y de resultado crea el allmacen de certificados
                if (status == SignatureStatus.Valid)
                {
                    // A missing or unreadable CertificateValues element makes the whole signature
                    // BadFormat, because the later certificate checks need it.
                    status = VerifyCertificateValues(signedXml, ref x509Certificate2Collection);

                    // Crea la extra c509Collection desde los certificados.
                    if (status == SignatureStatus.Valid)
                        signatureInfo.x509Chain = ExtraStoreX509Chain(null, x509Certificate2Collection);
                }

                // verifica revocation values y de resultado nos crea eel almacen crl
                if (status == SignatureStatus.Valid)
                {
                    // The CRLs go straight into signatureInfo.crlStore, which the TSA, signer and
                    // archive checks all pass to Certificate.Verify.
                    status =  VerifyRevocationValues(signedXml, ref signatureInfo.crlStore);    
                }


                // verifica el signing time
                if (status == SignatureStatus.Valid)
                {
                    // As in the basic Verify, the signing-time status is recorded without changing
                    // the overall status.
                    signatureInfo.signingTimeStatus= VerifySigningTime(signedXml, ref signatureInfo.signingTime, ref signatureInfo.signingTimeUtc);
                    signatureInfo.verificationOnSigningTime = true;
                }




                // verifica la signature timestamp, depende de la lectura de los certificados X509TSA
                if (status == SignatureStatus.Valid)
                {
                    // Mira si x509 certificate es Valido
                    signatureInfo.x509ChainTSA = ExtraStoreX509Chain(null, x509Certificate2Collection);

                    // A separate chain built from the same certificates is used for the TSA check,
                    // so the signature timestamp is judged from embedded evidence rather than from
                    // a store.
                    signatureInfo.timeStampStatus = VerifySignatureTimeStamp(signatureElement, signatureInfo.x509ChainTSA, signatureInfo.crlStore, ref signatureInfo.timestampDateTime, ref signatureInfo.timestampDateTimeUtc, ref signatureInfo.x509TSA, ref signatureInfo.x509TSAStatus);

                    // verificas el elemetno xades:SingatureTimeStamp
                    if (signatureInfo.timeStampStatus == SignatureAttributesStatus.NotExist)
                        status = SignatureStatus.BadFormat;
                    else if (signatureInfo.timeStampStatus == SignatureAttributesStatus.Valid)
                        signatureInfo.verificationOnSigningTime = false;

                    // A TSA certificate whose CRL is missing, or whose chain cannot be built from
                    // the embedded data, makes the signature BadFormat, since XAdES-A must carry
                    // that evidence.
                    if (signatureInfo.x509TSAStatus == X509CertificateStatus.CrlNotFound || signatureInfo.x509TSAStatus == X509CertificateStatus.ChainNotBuild)
                        status = SignatureStatus.BadFormat;
                }

                // Añade la lista de referencias.
                signatureInfo.references = signedXml.SignedInfo.References;


                
            }
            catch
            {
                // Any exception in the structural checks makes the signature NotValid, and the
                // later steps are skipped.
                status = SignatureStatus.NotValid;
            }

            // Verificando la firma de la firma.
            if (status == SignatureStatus.Valid)
            {
                try
                {
                    // Se verifica la firma.
                    LoadReferenceFiles(signedXml);
                    // Attaches the referenced files and checks only the signature value against
                    // the KeyInfo certificate.
                    status = signedXml.CheckSignature(signatureInfo.x509, true) ? SignatureStatus.Valid : SignatureStatus.NotValid;

                }
                catch
                {
                    if (status == SignatureStatus.Valid)
                        status = SignatureStatus.NotValid;
                }
            }

            // verifica el certificado
            if (status == SignatureStatus.Valid)
            {
                Certificate certificate = new Certificate(signatureInfo.x509);
                // Judged at the signature timestamp's time when that timestamp was Valid, and
                // otherwise at signing time, using only the embedded certificates and CRLs.
                signatureInfo.x509Status = certificate.Verify(signatureInfo.x509Chain.ChainPolicy.ExtraStore, signatureInfo.crlStore, (signatureInfo.verificationOnSigningTime) ? signatureInfo.signingTime : signatureInfo.timestampDateTime);
                
                // Any non-Valid certificate status, including a missing CRL, gives
                // ArchiveNotValid. This is unlike the basic Verify, which sorts statuses into
                // NotValid and Incomplete.
                if (signatureInfo.x509Status != X509CertificateStatus.Valid)
                    status = SignatureStatus.ArchiveNotValid;
            }

            // Verifica el ArchiveTimeStamp sólo si no hay problemas anteriores.
            if (status == SignatureStatus.Valid || status == SignatureStatus.Incomplete)
            {
                // verificación del archive time stamp
                signatureInfo.archiveTimeStampStatus = VerifyArchiveTimeStamp(path, document, signatureElement, signatureInfo.x509Chain, signatureInfo.crlStore, ref signatureInfo.archiveTimeStampDateTime, ref signatureInfo.archiveTimeStampDateTimeUtc, ref signatureInfo.x509ArchiveTimeStampTSA, ref signatureInfo.x509ArchiveTimeStampTSAStatus);

                // The archive timestamp runs only after every earlier check has passed. A result
                // other than Valid or Incomplete, including a missing ArchiveTimeStamp (NotExist),
                // turns the signature into ArchiveNotValid.
                if (signatureInfo.archiveTimeStampStatus != SignatureAttributesStatus.Valid && signatureInfo.archiveTimeStampStatus != SignatureAttributesStatus.Incomplete)
                {
                    if (status != SignatureStatus.BadFormat)
                        status = SignatureStatus.ArchiveNotValid;
                }

            }

            return status;
        }
        #endregion

    }

}
