// Stand-in for the maker's Evritra.CertificateValidation library, which is not served: written
// from its callers in com.evritra (AutoUpdateUtil, LanguageUpdateUtil, WebSubscriptionSettings).
// It refuses whatever it cannot verify:
// - XMLFileValidator: the document must carry one enveloped XML signature covering the whole
//   document, made with the key of the X.509 certificate in its KeyInfo, and that certificate must
//   chain to a root the system trusts (the machine's or the user's root store). Revocation is
//   not checked.
// - FileValidator: the file's Authenticode signature is checked by Windows (WinVerifyTrust);
//   where Windows is not there to ask, the file is refused.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Evritra.CertificateValidation
{
    /// <summary>
    /// Result of a signature check. Callers read success as OK, Valid or TRUSTED: one value.
    /// </summary>
    public enum TrustStatus
    {
        Untrusted = 0,
        OK = 1,
        Valid = OK,
        TRUSTED = OK
    }

    public static class XMLFileValidator
    {
        public static TrustStatus GetTrustStatus(XmlDocument document)
        {
            try
            {
                if (document == null || document.DocumentElement == null)
                    return TrustStatus.Untrusted;

                XmlNodeList signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
                if (signatures.Count != 1)
                    return TrustStatus.Untrusted;

                SignedXml signedXml = new SignedXml(document);
                signedXml.LoadXml((XmlElement)signatures[0]);

                // Only a signature over the whole document says anything about the values read
                // from it.
                if (signedXml.SignedInfo.References.Count == 0)
                    return TrustStatus.Untrusted;
                foreach (Reference reference in signedXml.SignedInfo.References)
                {
                    if (!string.IsNullOrEmpty(reference.Uri))
                        return TrustStatus.Untrusted;
                }

                X509Certificate2Collection certificates = new X509Certificate2Collection();
                foreach (KeyInfoClause clause in signedXml.KeyInfo)
                {
                    if (clause is KeyInfoX509Data data && data.Certificates != null)
                    {
                        foreach (X509Certificate certificate in data.Certificates)
                            certificates.Add(new X509Certificate2(certificate));
                    }
                }
                if (certificates.Count == 0)
                    return TrustStatus.Untrusted;

                X509Certificate2 signer = certificates[0];
                if (!signedXml.CheckSignature(signer, true))
                    return TrustStatus.Untrusted;

                return IsTrustedSigner(signer, certificates) ? TrustStatus.OK : TrustStatus.Untrusted;
            }
            catch (Exception)
            {
                return TrustStatus.Untrusted;
            }
        }

        private static bool IsTrustedSigner(X509Certificate2 signer, X509Certificate2Collection extra)
        {
            using (X509Chain chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.ChainPolicy.ExtraStore.AddRange(extra);
                return chain.Build(signer);
            }
        }
    }

    public static class FileValidator
    {
        public static TrustStatus GetTrustStatus(string fileName)
        {
            if (!OperatingSystem.IsWindows() || string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return TrustStatus.Untrusted;

            return WinTrust.Verify(Path.GetFullPath(fileName)) ? TrustStatus.OK : TrustStatus.Untrusted;
        }
    }

    internal static class WinTrust
    {
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        private const uint WTD_UI_NONE = 2;
        private const uint WTD_REVOKE_NONE = 0;
        private const uint WTD_CHOICE_FILE = 1;
        private const uint WTD_STATEACTION_VERIFY = 1;
        private const uint WTD_STATEACTION_CLOSE = 2;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [In] ref Guid pgActionID, ref WINTRUST_DATA pWVTData);

        public static bool Verify(string path)
        {
            WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO
            {
                cbStruct = (uint)Marshal.SizeOf<WINTRUST_FILE_INFO>(),
                pcwszFilePath = path
            };
            IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf<WINTRUST_FILE_INFO>());
            try
            {
                Marshal.StructureToPtr(fileInfo, pFile, false);
                WINTRUST_DATA data = new WINTRUST_DATA
                {
                    cbStruct = (uint)Marshal.SizeOf<WINTRUST_DATA>(),
                    dwUIChoice = WTD_UI_NONE,
                    fdwRevocationChecks = WTD_REVOKE_NONE,
                    dwUnionChoice = WTD_CHOICE_FILE,
                    pFile = pFile,
                    dwStateAction = WTD_STATEACTION_VERIFY
                };
                Guid action = GenericVerifyV2;
                int result = WinVerifyTrust(new IntPtr(-1), ref action, ref data);

                data.dwStateAction = WTD_STATEACTION_CLOSE;
                WinVerifyTrust(new IntPtr(-1), ref action, ref data);
                return result == 0;
            }
            finally
            {
                Marshal.DestroyStructure<WINTRUST_FILE_INFO>(pFile);
                Marshal.FreeHGlobal(pFile);
            }
        }
    }
}
