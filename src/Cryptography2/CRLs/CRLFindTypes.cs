namespace Cryptography2.CRLs
{
    /// <summary>
    /// dwFindType of CertFindCRLInStore.
    /// </summary>
    public enum CRLFindTypes : uint
    {
        /// <summary>
        /// Every CRL; pvFindPara is not read.
        /// </summary>
        CRL_FIND_ANY = 0,
        /// <summary>
        /// pvFindPara is the issuer's CERT_CONTEXT.
        /// </summary>
        CRL_FIND_ISSUED_BY = 1,
        /// <summary>
        /// pvFindPara is a CRL_FIND_ISSUED_FOR_PARA: the subject's and the issuer's CERT_CONTEXT.
        /// </summary>
        CRL_FIND_ISSUED_FOR = 3
    }
}
