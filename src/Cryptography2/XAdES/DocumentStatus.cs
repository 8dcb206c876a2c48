/// <summary>
/// Zawiera metody i wlasnosci obslugujace podpis cyfrowy.
/// </summary>
namespace Cryptography2.XAdES
{
    /// <summary>
    /// Status dokumentu
    /// </summary>
    public enum DocumentStatus
    {
        /// <summary>
        /// Wszystko w porządku
        /// </summary>
        Valid = 0,

        /// <summary>
        /// Element aktualny, brak zdefiniowanych podpisów
        /// </summary>
        Incomplete = 1,

        /// <summary>
        /// Niepoprawny dokument
        /// </summary>
        NotValid = 2,

        /// <summary>
        /// Dokument nie posiada pliku xml lub xml jest niepoprawny
        /// </summary>
        BadFormat = 3,
    }
}
