/*
 * Turns signing and verification status values into Polish messages for the user. Three static
 * overloads each switch over one status enum and return the matching text, or an empty string for
 * a value without a case. The signing-process overload also takes the document name, which only
 * selects between two messages for a failed document creation.
 */
namespace Cryptography2.XAdES
{
    /// <summary>
    /// Reprezentacja złożonego podpisu
    /// </summary>
    public class Signature
    {
        /// <summary>
        /// The verified case maps to "verified correctly" and the incomplete case to "verified
        /// incompletely". The four failure states share one "verified negatively" message, so the
        /// text alone does not tell which check failed.
        /// </summary>
        public static string StatusFriendlyName(SignatureStatus status)
        {
            string statusStr = string.Empty;
            switch (status)
            {
                case SignatureStatus.Valid:
                    statusStr = "Poprawnie zweryfikowany"; break;
                case SignatureStatus.Incomplete:
                    statusStr = "Niekompletnie zweryfikowany"; break;
                case SignatureStatus.NotValid:
                case SignatureStatus.BadFormat:
                case SignatureStatus.ReferenceFileNotFound:
                case SignatureStatus.ArchiveNotValid:
                    statusStr = "Negatywnie zweryfikowany"; break;
            }
            return statusStr;
        }

        /// <summary>
        /// Uses the same three texts for the attribute status.
        /// </summary>
        public static string StatusFriendlyName(SignatureAttributesStatus status)
        {
            string statusStr = string.Empty;
            switch (status)
            {
                case SignatureAttributesStatus.Valid:
                    statusStr = "Poprawnie zweryfikowany"; break;
                case SignatureAttributesStatus.Incomplete:
                    statusStr = "Niekompletnie zweryfikowany"; break;
                case SignatureAttributesStatus.NotValid:
                    statusStr = "Negatywnie zweryfikowany"; break;
            }
            return statusStr;
        }

        /// <summary>
        /// Each failure message is built from lines joined by carriage return and line feed, and
        /// ends with a line saying the signing process was aborted.
        /// </summary>
        public static string StatusFriendlyName(SignProcessStatus status,string documentName)
        {
            string statusStr = string.Empty;
            switch (status)
            {
                case SignProcessStatus.Valid:
                    statusStr = "Składanie podpisu zakończone poprawnie."; break;

                case SignProcessStatus.CreateDocumentFailt:
                    // Only an exactly empty name selects the new-document message. A null name is
                    // not equal to string.Empty, so it gets the read-error message.
                    if (documentName == string.Empty)
                    {
                        statusStr = "Wystąpił błąd tworzenia nowego dokumentu.\r\n" +
                            "Proces podpisywania został przerwany."; 
                    }
                    else
                    {
                        statusStr = "Wystąpił błąd odczytu dokumentu.\r\n" +
                            "Proces podpisywania został przerwany."; 
                    }
                    break;
                case SignProcessStatus.SetCspHandlerFailt:
                    statusStr = "Wystąpił błąd dostępu do klucza prywatnego podpisującego.\r\n" +
                        "Proces podpisywania został przerwany."; break;

                case SignProcessStatus.SignFailt:
                    statusStr = "Wystąpił błąd podpisywania.\r\n" +
                        "Proces podpisywania został przerwany."; break;

                case SignProcessStatus.SignatureHashFailt:
                    statusStr = "Wystąpił błąd wyznaczania skrótu podpisu w celu złożenia znacznika czasu.\r\n" +
                        "Proces podpisywania został przerwany."; break;

                case SignProcessStatus.SignRequestFailt:
                    statusStr = "Wystąpił błąd podpisywania żądania znacznika czasu.\r\n" +
                        "Proces podpisywania został przerwany."; break;

                // Failures that depend on an outside service add a hint line. A failed fetch or a
                // bad response status points at the time-stamp authority and connection settings,
                // a failed signing-time fetch at the internet connection, and a non-qualified
                // authority at the signing configuration.
                case SignProcessStatus.GetResponseFailt:
                    statusStr = "Wystąpił błąd pobierania znacznika czasu." +
                        "\r\n" +
                        "Sprawdź konfigurację urzędu znakowania czasem i konfigurację połączenia internetowego.\r\n" +
                        "Proces podpisywania został przerwany."; break;

                case SignProcessStatus.ResponseVerificationFailt:
                    statusStr = "Wystąpił błąd weryfikacji znacznika czasu.\r\n" +
                        "Proces podpisywania został przerwany."; break;

                case SignProcessStatus.ResponseBadStatus:
                    statusStr = "Odebrano znacznik czasu wygenerowany na podstawie błędnego żądania." +
                        "\r\n" +
                        "Sprawdź konfigurację urzędu znakowania czasem i konfigurację połączenia internetowego.\r\n" +
                        "Proces podpisywania został przerwany."; break;

                case SignProcessStatus.AddSignatureAttributeFailt:
                    statusStr = "Wystąpił błąd w trakcie dodawania znacznika czasu do podpisu.\r\n" +
                        "Proces podpisywania został przerwany."; break;

                case SignProcessStatus.AddSignatureFailt:
                    statusStr = "Wystąpił błąd w trakcie dodawania podpisu do dokumentu.\r\n" +
                        "Proces podpisywania został przerwany."; break;

                case SignProcessStatus.GetCspHandlerFailt:
                    statusStr = "Wystąpił błąd inicjowania bezpiecznego środowiska.\r\n" +
                        "Proces podpisywania został przerwany."; break;

                case SignProcessStatus.SaveDocumentFailt:
                    statusStr = "Wystąpił błąd zapisu dokumentu.\r\n" +
                        "Proces podpisywania został przerwany."; break;

                case SignProcessStatus.GetSigningTimeFailt:
                    statusStr = "Wystąpił błąd pobierania czasu złożenia podpisu.\r\n" +
                        "Sprawdź połączenie internetowe.\r\n" +
                        "Proces podpisywania został przerwany."; break;

                // Covers an authority that is not qualified or could not be confirmed as
                // qualified; the text suggests choosing another one.
                case SignProcessStatus.NotQualifiedTimeStamp:
                    statusStr = "Urząd znakowania czasem nie jest lub nie udało się potwierdzić, że jest urzędem kwalifikowanym.\r\n" +
                        "Sprawdź konfigurację środowiska do składania podpisu lub wybierz inny urząd znakowania czasem.\r\n" +
                        "Proces podpisywania został przerwany."; break;
            }
            return statusStr;
        }
    }
}
