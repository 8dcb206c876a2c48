namespace Cryptography2.CRLs
{
    /// <summary>
    /// dwFindFlags of CertFindCRLInStore (CRL_FIND_ISSUED_BY_*_FLAG).
    /// </summary>
    public enum CRLFindFlags : uint
    {
        None = 0,
        /// <summary>
        /// CRL_FIND_ISSUED_BY_AKI_FLAG: the CRL's authority key identifier (key identifier, or
        /// issuer and serial number) must match the issuer's.
        /// </summary>
        TryToFindBySerial = 1
    }
}
