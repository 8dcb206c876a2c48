/// <summary>
/// Zawiera metody i wlasnosci obslugujace podpis cyfrowy.
/// </summary>
namespace Cryptography2.XAdES
{
    /// <summary>
    /// Deklaruje rodzaj podpisu
    /// </summary>
    public enum SignatureType
    {
        /// <summary>
        /// Pojedynczy podpis
        /// </summary>
        Signature = 0,

        /// <summary>
        /// Podpis z wieloma podpisami
        /// </summary>
        Multisignature = 1,

        /// <summary>
        /// Podpis z kontrasygnatą
        /// </summary>
        Countersignature = 2,
    }
}
