/// <summary>
/// Zawiera metody i wlasnosci obslugujace podpis cyfrowy.
/// </summary>
namespace Cryptography2.Certificates
{
    /// <summary>
    /// Typ certyfikatu
    /// </summary>
    public enum X509Type
    {
        /// <summary>
        /// Kwalifikowany
        /// </summary>
        Qualified = 0,

        /// <summary>
        /// Niekwalifikowany
        /// </summary>
        NotQualified = 1,

        /// <summary>
        /// Kwalifikowany CA
        /// </summary>
        QualifiedCA = 2,

        /// <summary>
        /// Niekwalifikowany CA
        /// </summary>
        NotQualifiedCA = 3,

        /// <summary>
        /// TSA Kwalifikowany
        /// </summary>
        QualifiedTSA = 4,

        /// <summary>
        /// TSA Niekwalifikowany
        /// </summary>
        NotQualifiedTSA = 5,
    }
}
