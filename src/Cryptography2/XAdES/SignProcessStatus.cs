/// <summary>
/// Zawiera metody i wlasnosci obslugujace podpis cyfrowy.
/// </summary>
namespace Cryptography2.XAdES
{
    /// <summary>
    /// Status czynności
    /// </summary>
    public enum SignProcessStatus
    {
        /// <summary>
        /// Operacja zakończona poprawnie
        /// </summary>
        Valid = 0,

        /// <summary>
        /// Problem podczas tworzenia dokumentu
        /// </summary>
        CreateDocumentFailt = 1,

        /// <summary>
        /// Problem podczas ustalania uchwytu CSP
        /// </summary>
        SetCspHandlerFailt = 2,

        /// <summary>
        /// Problem podczas podpisywania otrzymanego hasha
        /// </summary>
        SignFailt = 3,

        /// <summary>
        /// Nie można obliczyc podpisywanego hasha
        /// </summary>
        SignatureHashFailt = 4,

        /// <summary>
        /// Problem podczas tworzenia zapytania
        /// </summary>
        SignRequestFailt = 5,

        /// <summary>
        /// Problem podczas pobierania odpowiedzi z serwera
        /// </summary>
        GetResponseFailt = 6,

        /// <summary>
        /// Problem podczas walidacji zwrotnej z serwera
        /// </summary>
        ResponseVerificationFailt = 7,

        /// <summary>
        /// Zwrócona informacje błędu jako odpowiedź podpisu
        /// </summary>
        ResponseBadStatus = 8,

        /// <summary>
        /// Problem podczas dodawania atrybutu podpisu
        /// </summary>
        AddSignatureAttributeFailt = 9,

        /// <summary>
        /// Problem podczas dodawania podpisu
        /// </summary>
        AddSignatureFailt = 10,

        /// <summary>
        /// Problem podczas pobierania uchwytu do CSP
        /// </summary>
        GetCspHandlerFailt = 11,

        /// <summary>
        /// Problem podczas zapisywania dokumentu
        /// </summary>
        SaveDocumentFailt = 12,

        /// <summary>
        /// Nie powiodła się próba pobrania z serwera czasu podpisu
        /// </summary>
        GetSigningTimeFailt = 13,

        /// <summary>
        /// Znacznik czasu nie jest kwalifikowany
        /// </summary>
        NotQualifiedTimeStamp = 14,
    }
}
