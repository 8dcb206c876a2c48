namespace Cryptography2.CRLs
{
    /// <summary>
    /// How CertAddCRLContextToStore treats a CRL already in the store (CERT_STORE_ADD_*).
    /// </summary>
    public enum X509AddDisposition : uint
    {
        X509AdditionReplaceExisting = 3
    }
}
