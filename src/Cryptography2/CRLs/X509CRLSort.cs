/*
 * Lists the two keys, serial number and revocation date, for ordering revoked entries.
 */
namespace Cryptography2.CRLs
{
    /// <summary>
    /// Legenda
    /// </summary>
    public enum X509CRLSort
    {
        SerialNumber,
        RevocationDate,
    }
}
