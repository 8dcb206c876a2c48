using System.Security.Cryptography.X509Certificates;
using Cryptography2.Certificates;
using Xunit;

namespace CyvoDor.Tests
{
    public class BigIntegerTests
    {
        // A 20-byte serial (the longest RFC 5280 allows) goes into XAdES X509SerialNumber in decimal.
        [Fact]
        public void SerialNumberIsWrittenInDecimal()
        {
            Certificate certificate = new Certificate(new X509Certificate2(TestCertificates.Create(
                "7f3a9c0012bb45e6d8f1203344556677889900aa")));
            Assert.Equal("726348860657646231530850011498713172613801771178", certificate.GetSerialNumberIntegerString());
        }
    }
}
