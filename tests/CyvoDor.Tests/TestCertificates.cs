/*
 * Create calls openssl through Run to make a one-off self-signed certificate in a random temp
 * folder and returns its DER bytes. Run throws with the program's error output when the program
 * exits non-zero.
 */
using System.Diagnostics;
using System.IO;

namespace CyvoDor.Tests
{
    /// <summary>
    /// Certificates made by openssl for the tests.
    /// </summary>
    internal static class TestCertificates
    {
        /// <summary>
        /// A self-signed certificate with the given serial number (hex), in DER.
        /// </summary>
        public static byte[] Create(string serialHex)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "c.der");
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout " + Path.Combine(dir, "k.pem") + " -subj /CN=Test -days 30 -set_serial 0x" + serialHex + " -outform DER -out " + file);
            byte[] der = File.ReadAllBytes(file);
            // The folder and its key are deleted once the bytes are read, so only the returned
            // array outlives the call.
            Directory.Delete(dir, true);
            return der;
        }

        public static void Run(string program, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                // Error output is read to its end before waiting, so a process that fills that
                // pipe cannot block the wait.
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new IOException(program + " " + arguments + ": " + error);
            }
        }
    }
}
