/// <summary>
/// Zawiera metody i wlasnosci obslugujace podpis cyfrowy.
/// </summary>
namespace Cryptography2.XAdES
{
    /// <summary>
    /// Status sprawdzania schematu
    /// </summary>
    public enum XmlSchemaStatus
    {
        /// <summary>
        /// Prawidłowy schemat
        /// </summary>
        Valid = 0,

        /// <summary>
        /// Niepoprawny schemat
        /// </summary>
        NotValid = 1,

        /// <summary>
        /// Brak schematu
        /// </summary>
        SchemaNotAvailable = 2
    }
}
