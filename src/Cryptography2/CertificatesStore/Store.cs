/*
 * Reads certificates from a Windows certificate store. Each method opens a store that must already
 * exist, runs one Find query and closes the store before returning the result.
 */
namespace Cryptography2.CertificatesStore
{
	using System;
	using System.Security.Cryptography.X509Certificates;	
	using Cryptography2;

	public class Store
	{
		public static X509Certificate2Collection Certificates(StoreName storeName, StoreLocation storeLocation, bool onlyValid)
		{
			X509Store x509Store = new X509Store(storeName, storeLocation);
			x509Store.Open(OpenFlags.OpenExistingOnly);
			// Keeps the certificates valid at the current local time; onlyValid also requires them
			// to pass chain validation.
			X509Certificate2Collection certificateCollection = x509Store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, onlyValid);

			x509Store.Close();

			return certificateCollection;
		}

		public static X509Certificate2 FindCertificate(StoreName storeName, StoreLocation storeLocation, string thumbprint)
		{
			X509Certificate2 certificate = null;

			X509Store x509Store = new X509Store(storeName, storeLocation);
			x509Store.Open(OpenFlags.OpenExistingOnly);
			X509Certificate2Collection certificateCollection = x509Store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);

			// Returns the first match, or null when nothing matches.
			if (certificateCollection.Count > 0) certificate = certificateCollection[0];
				

			x509Store.Close();

			return certificate;
		}
	}
}
