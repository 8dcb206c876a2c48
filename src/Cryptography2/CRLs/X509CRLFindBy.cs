namespace Cryptography2.CRLs
{
    /// <summary>
    /// Legenda
    /// </summary>
    public enum X509CRLFindBy
    {
        Signature,
        IssuerName
    }
}
