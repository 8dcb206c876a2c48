/// <summary>
/// Zawiera metody i wlasnosci obslugujace podpis cyfrowy.
/// </summary>
namespace Cryptography2.XAdES
{
    /// <summary>
    /// Status atrybutów podpisu
    /// </summary>
    public enum SignatureAttributesStatus
    {
        /// <summary>
        /// Atrybut nie istnieje
        /// </summary>
        NotExist = 0,

        /// <summary>
        /// Atrybut istnieje ale jest w złej strukturze xml
        /// </summary>
        BadStructure = 1,

        /// <summary>
        /// Próba przetworzenia wartości elementu zakończyła się niepowodzeniem
        /// </summary>
        BadFormat = 2,

        /// <summary>
        /// Wszystko w porządku
        /// </summary>
        Valid = 3,

        /// <summary>
        /// Brakuje np. znacznika czasu lub cos niekompletne
        /// </summary>
        Incomplete = 4,

        /// <summary>
        /// Niepoprawny atrybut
        /// </summary>
        NotValid = 5,
    }
}
