/// <summary>
/// Zawiera metody i wlasnosci obslugujace podpis cyfrowy.
/// </summary>
namespace Cryptography2.XAdES
{
    /// <summary>
    /// Status elementu Signature
    /// </summary>
    public enum SignatureStatus
    {
        /// <summary>
        /// Cała struktura podpisu i wszystkie referencje prawidłowe, algorytmy są zgodne
        /// i potwierdzone.
        /// </summary>
        Valid = 0,

        /// <summary>
        /// Koperta kryptograficzna zawiera niewystarczającą ilość danych potrzebnych do 
        /// zweryfikowania podpisu.
        /// </summary>
        Incomplete = 1,

        /// <summary>
        /// Struktura podpisu jest niepoprawna lub co najmniej jeden algorytm/certyfikat 
        /// jest niezgodny z normą.
        /// </summary>
        NotValid = 2,

        /// <summary>
        /// Pojemnik nie ma struktury zgodnej z formatem W3C Signature.
        /// </summary>
        BadFormat = 3,

        /// <summary>
        /// Nie znaleziono elemenu referencji
        /// </summary>
        ReferenceFileNotFound = 4,

        /// <summary>
        /// Niepoprawne atrybuty archiwum
        /// </summary>
        ArchiveNotValid = 5,
    }
}
