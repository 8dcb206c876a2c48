/// <summary>
/// Zawiera metody i wlasnosci obslugujace podpis cyfrowy.
/// </summary>
namespace Cryptography2.Certificates
{
    /// <summary>
    /// Legenda
    /// </summary>
    public enum X509CertificateStatus
    {
        Valid,
        SignatureNotValid,
        TimeNotValid,

        ChainNotBuild,
        CrlNotFound,
        CrlTimeNotValid,
        Revoked,
        Hold,

        ChainTimeNotValid,
        ChainCrlNotFound,
        ChainCrlTimeNotValid,
        ChainRevoked,
        ChainHold
    }
}
