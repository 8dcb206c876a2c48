/*
 * Builds an X509Chain for one certificate, using a custom CryptoAPI chain engine when the chain
 * policy's ExtraStore holds certificates. ExtraStore copies a certificate collection into a new
 * in-memory store as links. Build uses two such stores to configure an engine and asks
 * CertGetCertificateChain for a chain context. On success it wraps that context in a new X509Chain
 * and assigns it back through the ref parameter. An exception anywhere in that path frees the
 * native handles and falls back to the managed X509Chain.Build, which is also used when ExtraStore
 * is null or empty.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Cryptography2.Certificates
{
    internal class Chain
    {
        /// <summary>
        /// Bit values for CERT_CHAIN_ENGINE_CONFIG.dwFlags; Build sets only
        /// CERT_CHAIN_CACHE_END_CERT, and no other member is passed anywhere in this class.
        /// </summary>
        internal enum Flags : uint
        {
            CERT_CHAIN_CACHE_END_CERT = 0x00000001,
            CERT_CHAIN_CACHE_ONLY_URL_RETRIEVAL = 0x00000004,
            CERT_CHAIN_USE_LOCAL_MACHINE_STORE = 0x00000008,
            CERT_CHAIN_ENABLE_CACHE_AUTO_UPDATE = 0x00000010,
            CERT_CHAIN_ENABLE_SHARE_STORE = 0x00000020
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct CERT_ENHKEY_USAGE
        {
            internal uint cUsageIdentifier;
            internal IntPtr Usage;
        }

        /// <summary>
        /// Sequential layout mirrors the native parameter block read by CertGetCertificateChain, so
        /// the field order must not change; Build fills cbSize from Marshal.SizeOf so the API can
        /// tell which fields are present.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct CERT_CHAIN_PARA
        {
            internal uint cbSize;
            internal CERT_USAGE_MATCH RequestedUsage;
            internal CERT_USAGE_MATCH RequestedIssuancePolicy;
            internal uint dwUrlRetrievalTimeout;
            /// <summary>
            /// A C# bool in a sequentially laid out struct marshals as a 4-byte Win32 BOOL, which
            /// matches the native field width.
            /// </summary>
            internal bool fCheckRevocationFreshnessTime;
            internal uint dwRevocationFreshnessTime;
        }

        /// <summary>
        /// Build copies this into unmanaged memory because CertCreateCertificateChainEngine takes a
        /// raw pointer to it; the field order is the native one and must be kept.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct CERT_CHAIN_ENGINE_CONFIG
        {
            internal uint cbSize;
            internal IntPtr hRestrictedRoot;
            internal IntPtr hRestrictedTrust;
            internal IntPtr hRestrictedOther;
            internal uint cAdditionalStore;
            internal IntPtr rghAdditionalStore;
            internal uint dwFlags;
            internal uint dwUrlRetrievalTimeout;
            internal uint MaximumCachedCertificates;
            internal uint CycleDetectionModulus;
        }

        /// <summary>
        /// Used twice inside CERT_CHAIN_PARA; Build sets only dwType to 0 and leaves Usage zeroed,
        /// so no usage identifiers are requested.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct CERT_USAGE_MATCH
        {
            internal uint dwType;
            internal CERT_ENHKEY_USAGE Usage;
        }

        /// <summary>
        /// The provider is an IntPtr so that a numeric provider id, such as the memory provider 2
        /// used by ExtraStore, can be passed instead of a string; that provider takes a null
        /// pvPara.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern IntPtr CertOpenStore(
          [In] IntPtr lpszStoreProvider,
          [In] uint dwMsgAndCertEncodingType,
          [In] IntPtr hCryptProv,
          [In] uint dwFlags,
          [In] string pvPara);

        /// <summary>
        /// ExtraStore passes IntPtr.Zero for ppStoreContext, so no context for the added link is
        /// handed back.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern bool CertAddCertificateLinkToStore(
            [In] IntPtr hCertStore,
            [In] IntPtr pCertContext,
            [In] uint dwAddDisposition,
            [In, Out] IntPtr ppStoreContext);

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern bool CertCloseStore(
           [In] IntPtr hCertStore,
           [In] uint dwFlags);

        /// <summary>
        /// phChainEngine receives the new engine handle, which Build releases with
        /// CertFreeCertificateChainEngine on both its success and exception paths.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool CertCreateCertificateChainEngine(
          [In] IntPtr pConfig,
          ref IntPtr phChainEngine);

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern void
            CertFreeCertificateChainEngine(
            [In] IntPtr hChainEngine);

        /// <summary>
        /// ppChainContext receives a chain context that the caller must release with
        /// CertFreeCertificateChain.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern bool
            CertGetCertificateChain(
            [In] IntPtr hChainEngine,
            [In] IntPtr pCertContext,
            [In] ref System.Runtime.InteropServices.ComTypes.FILETIME pTime,
            [In] IntPtr hAdditionalStore,
            [In] ref CERT_CHAIN_PARA pChainPara,
            [In] uint dwFlags,
            [In] IntPtr pvReserved,
            [In, Out] ref IntPtr ppChainContext);

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern bool
            CertFreeCertificateChain(
            [In] IntPtr pChainContext);

        /// <summary>
        /// Returns a handle to a new memory store holding a link to each certificate in the
        /// collection, or IntPtr.Zero when the store cannot be opened or any add fails. An empty
        /// collection yields an open, empty store. The caller owns the returned handle.
        /// </summary>
        private static IntPtr ExtraStore(X509Certificate2Collection certificates)
        {
            IntPtr hStore = IntPtr.Zero;

            IntPtr openStore = new IntPtr(2/*CERT_STORE_PROV_MEMORY*/);
            uint encodingType = 1/*X509_ASN_ENCODING*/;
            // ORed with encodingType below: 1 | 65537 = 65537, so both encodings are requested.
            uint encodingType2 = 1/*X509_ASN_ENCODING*/ | 65536/*PKCS_7_ASN_ENCODING*/;
            // 8192 | 512 = 8704 is passed as the open flags.
            uint openStoreFlags = 8192/*CERT_STORE_DEFER_CLOSE_UNTIL_LAST_FREE_FLAG*/ | 512/*CERT_STORE_CREATE_NEW_FLAG*/;
            uint addDisposition = 4/*CERT_STORE_ADD_REPLACE_EXISTING_INHERIT_PROPERTIES*/;

            try
            {
                // If opening fails, hStore stays zero and the loop is skipped, so zero is returned
                // without an exception.
                hStore = CertOpenStore(openStore, encodingType | encodingType2, IntPtr.Zero, openStoreFlags, null);
                if (hStore != IntPtr.Zero)
                {
                    foreach (X509Certificate certificate in certificates)
                    {
                        // A failed add throws only to reach the catch, which closes the partly
                        // filled store instead of returning it.
                        if (!CertAddCertificateLinkToStore(hStore, certificate.Handle, addDisposition, IntPtr.Zero))
                            throw new Exception();
                    }
                }
            }
            catch
            {
                // Closing here and zeroing the handle makes the method's only failure result
                // IntPtr.Zero.
                if (hStore != IntPtr.Zero)
                    CertCloseStore(hStore, 0);
                hStore = IntPtr.Zero;
            }

            return hStore;
        }

        /// <summary>
        /// Returns true when a chain context was obtained, in which case chain is replaced by a new
        /// X509Chain built from that context. If engine creation or CertGetCertificateChain returns
        /// false without throwing, the result is false and chain is left as passed in. A true
        /// result says nothing about trust; that is reported in the chain's ChainStatus.
        /// </summary>
        public static bool Build(ref X509Chain chain, X509Certificate2 certificate)
        {
            bool retval = true;
            IntPtr hCertChainContext = IntPtr.Zero;

            IntPtr hChainEngine = IntPtr.Zero;
            IntPtr pChainEngineConfig = IntPtr.Zero;

            // The custom engine is used only when extra certificates are supplied; otherwise the
            // managed builder runs with the policy unchanged.
            if (chain.ChainPolicy.ExtraStore != null && chain.ChainPolicy.ExtraStore.Count > 0)
            {
                try
                {
                    // Built from an empty collection, so the engine's restricted root store
                    // contains no certificates. If a store handle comes back zero, the exception
                    // this can raise sends control to the catch and its managed fallback.
                    X509Store CARestrictedRoot = new X509Store(ExtraStore(new X509Certificate2Collection()));
                    X509Store ExtraRoot = new X509Store(ExtraStore(chain.ChainPolicy.ExtraStore));

                    CERT_CHAIN_ENGINE_CONFIG ChainEngineConfig = new CERT_CHAIN_ENGINE_CONFIG();
                    ChainEngineConfig.cbSize = (uint)Marshal.SizeOf(ChainEngineConfig);
                    ChainEngineConfig.hRestrictedRoot = CARestrictedRoot.StoreHandle;
                    // Trust and other lookups are both restricted to the same store of ExtraStore
                    // certificates.
                    ChainEngineConfig.hRestrictedTrust = ExtraRoot.StoreHandle;
                    ChainEngineConfig.hRestrictedOther = ExtraRoot.StoreHandle;
                    ChainEngineConfig.cAdditionalStore = 0;
                    ChainEngineConfig.rghAdditionalStore = IntPtr.Zero;
                    ChainEngineConfig.dwFlags = (uint)Flags.CERT_CHAIN_CACHE_END_CERT;
                    ChainEngineConfig.dwUrlRetrievalTimeout = 0;
                    ChainEngineConfig.MaximumCachedCertificates = 0;
                    ChainEngineConfig.CycleDetectionModulus = 0;

                    // StructureToPtr writes the config into this block, which is freed right after
                    // the engine call returns.
                    pChainEngineConfig = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CERT_CHAIN_ENGINE_CONFIG)));
                    Marshal.StructureToPtr(ChainEngineConfig, pChainEngineConfig, true);

                    retval = CertCreateCertificateChainEngine(pChainEngineConfig, ref hChainEngine);
                    Marshal.FreeHGlobal(pChainEngineConfig);

                    if (retval)
                    {
                        CERT_CHAIN_PARA CertChainPara = new CERT_CHAIN_PARA();
                        CertChainPara.cbSize = (uint)Marshal.SizeOf(CertChainPara);
                        CertChainPara.RequestedUsage.dwType = 0;
                        CertChainPara.RequestedIssuancePolicy.dwType = 0;
                        CertChainPara.dwUrlRetrievalTimeout = 0;
                        CertChainPara.fCheckRevocationFreshnessTime = false;
                        CertChainPara.dwRevocationFreshnessTime = 0;
                        // Overrides the 0 assigned above with the policy timeout in milliseconds;
                        // for example, 15 seconds becomes 15000.
                        CertChainPara.dwUrlRetrievalTimeout = (uint)chain.ChainPolicy.UrlRetrievalTimeout.TotalMilliseconds;

                        System.Runtime.InteropServices.ComTypes.FILETIME ft = new System.Runtime.InteropServices.ComTypes.FILETIME();
                        // ToFileTime gives a 64-bit count of 100-nanosecond ticks since 1601 UTC.
                        // It is split into its low and high 32-bit halves; for example,
                        // 0x01D0000012345678 gives low 0x12345678 and high 0x01D00000. The int
                        // casts keep the bits even when a half exceeds int.MaxValue.
                        long L_ft = chain.ChainPolicy.VerificationTime.ToFileTime();
                        ft.dwLowDateTime = (int)(L_ft & 0xFFFFFFFF);
                        ft.dwHighDateTime = (int)(L_ft >> 32);
                        uint dwFlags = 0;

                        // hAdditionalStore is zero, so extra certificates come only from the
                        // engine's configured stores. dwFlags 0 requests no revocation checking,
                        // and the policy's RevocationMode is not consulted on this path.
                        retval = CertGetCertificateChain(hChainEngine, certificate.Handle, ref ft, IntPtr.Zero, ref CertChainPara, dwFlags, IntPtr.Zero, ref hCertChainContext);
                    }

                    if (retval)
                    {
                        chain = new X509Chain(hCertChainContext);
                        // The managed chain holds its own duplicate of the context.
                        CertFreeCertificateChain(hCertChainContext);
                        // Zeroed so that no later code releases the same context a second time.
                        hCertChainContext = IntPtr.Zero;
                    }
                    // Reached whether or not a chain was obtained; if engine creation failed, the
                    // handle passed here is still zero.
                    CertFreeCertificateChainEngine(hChainEngine);
                }
                catch
                {
                    // Releases whatever handles exist at the point of failure, then retries with
                    // the managed builder on the chain object, whose policy still includes
                    // ExtraStore.
                    CertFreeCertificateChainEngine(hChainEngine);
                    CertFreeCertificateChain(hCertChainContext);
                    hCertChainContext = IntPtr.Zero;
                    retval = chain.Build(certificate);
                }
            }
            else
                retval = chain.Build(certificate);

            return retval;
        }
    }
}
