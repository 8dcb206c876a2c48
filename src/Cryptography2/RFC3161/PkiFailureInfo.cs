/// <summary>
/// Operacje i request/response mieszczace sie w RFC 3161
/// </summary>
namespace Cryptography2.RFC3161
{
    /// <summary>
    /// Odpowiedz sie nie powiodla z podanej przyczyny
    /// </summary>
    public enum PkiFailureInfo
    {
        Undefined = -1,

        /// <summary>
        /// Bad Alg -  Nieobslugiwany alg hashu
        /// </summary>
        BadAlg = 0,

        /// <summary>
        /// Request jest niewłaściwy
        /// </summary>
        BadRequest = 2,

        /// <summary>
        /// Indyktuje, że dane wiadomości ma nieproporcjonalną ilość lub lenghtowanai
        /// od tego co oczekuje TSA 
        /// </summary>
        BadDataFormat = 5,

        /// <summary>
        /// TSA znajdujący źródło czasowe, do którego można się odwołać dla jego
        /// wpisu czasu.
        /// </summary>
        TimeNotAvailable = 14,

        /// <summary>
        /// TSA nieakceptuje, zarówno polityki wnioskować policy albo nie
        /// dostępna policy
        /// </summary>
        UnacceptedPolicy = 15,

        /// <summary>
        /// Żądanie zawiera w sobie extensions, które TSA nie obsługuje
        /// </summary>
        UnacceptedExtension = 16,

        /// <summary>
        /// Dodatkowe informacje, które TSA w swoim czasie wymagają aby je dostarczyć
        /// </summary>
        AddInfoNotAvailable = 17,

        /// <summary>
        /// Ogolny blad systemu uniemozliwiajacy wydanie znacznika czasu
        /// </summary>
        SystemFailure = 25,
    }
}
