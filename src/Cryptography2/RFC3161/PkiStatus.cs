namespace Cryptography2.RFC3161
{
    /// <summary>
    /// Mozliwe statusy odpowiedzi TimeStampresponse
    /// </summary>
    public enum PkiStatus : byte
    {
        /// <summary>
        /// Udzielono pozytywnego zezwolenia na wykonanie operacji
        /// </summary>
        Granted = 0,

        /// <summary>
        /// Udzielono zezwolenia na wykonanie operacji ale z modyfikacja
        /// </summary>
        GrantedWithMods = 1,

        /// <summary>
        /// Nie udzielono zezwolenia na wykonanie operacji
        /// </summary>
        Rejection = 2,

        /// <summary>
        /// Zapytanie o przyspieszenie wydania zezwolenia na wykonanie operacji tzw. ping
        /// </summary>
        Waiting = 3,

        /// <summary>
        /// Certyfikat zostanie wkrótce odwołany - przedłużenie certyfikatu wymagane
        /// </summary>
        RevocationWarning = 4,

        /// <summary>
        /// Certyfikat został odwołany
        /// </summary>
        RevocationNotification = 5
    }
}
