using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Torritix.Services.SupportAssist.Logger;

namespace Torritix.Services.SupportAssist.SecurityUtility
{
    /// <summary>
    /// Signature checks of files before they are run, the TLS check of the maker's servers and the
    /// agent's own self-signed certificate.
    /// </summary>
    public static class CertificateUtility
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CertificateUtility), "");

        /// <summary>
        /// Signer looked for when a caller names none.
        /// </summary>
        private static readonly string[] DefaultSubjects = { "Torritix" };

        private static string _certificateThumbprint = string.Empty;

        /// <summary>
        /// True when the file carries a signing certificate that chains to a trusted root and whose
        /// subject (CN or O) matches one of the patterns (regular expressions; the maker's name when none
        /// are given). An unsigned or unreadable file fails.
        /// </summary>
        public static bool ValidateCertificateSignatureAndSubject(string filePath, IEnumerable<string> subjects = null)
        {
            X509Certificate2 signer = GetTrustedSigner(filePath);
            if (signer == null)
            {
                return false;
            }
            List<string> names = GetSubjectNames(signer);
            bool matched = (subjects ?? DefaultSubjects).Any(pattern => names.Any(name => Regex.IsMatch(name, pattern)));
            if (!matched)
            {
                Logger.Error(string.Format("Signer '{0}' of {1} is not an expected one", signer.Subject, filePath));
            }
            return matched;
        }

        /// <summary>
        /// True when the file's signing certificate chains to a trusted root, whoever signed it.
        /// </summary>
        public static bool IsExecutableFileTrusted(string filePath)
        {
            return GetTrustedSigner(filePath) != null;
        }

        /// <summary>
        /// Server certificate check: no TLS policy error and a common name inside the given domain.
        /// </summary>
        public static bool ValidateCertificate(X509Certificate certificate, SslPolicyErrors sslPolicyErrors, string domain)
        {
            if (certificate == null || sslPolicyErrors != SslPolicyErrors.None)
            {
                return false;
            }
            string commonName = new X509Certificate2(certificate).GetNameInfo(X509NameType.SimpleName, false) ?? string.Empty;
            return commonName.EndsWith(domain, StringComparison.OrdinalIgnoreCase)
                || commonName.Equals(domain.TrimStart('.', '*'), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Thumbprint of the certificate this process created for its local servers (empty when none),
        /// handed to the programs it starts so they can recognise the agent.
        /// </summary>
        public static string GetCertificate()
        {
            return _certificateThumbprint;
        }

        /// <summary>
        /// Creates a self-signed certificate for the local servers (127.0.0.1 / localhost), puts it in the
        /// machine's personal store and its PKCS#12 file in the application data folder; returns its
        /// thumbprint.
        /// </summary>
        public static string CreateSelfSignedCertificate(string friendlyName, string applicationDataPath)
        {
            using (RSA rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName("localhost");
                names.AddIpAddress(System.Net.IPAddress.Loopback);
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                using (X509Certificate2 created = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
                {
                    byte[] pkcs12 = created.Export(X509ContentType.Pfx);
                    var certificate = new X509Certificate2(pkcs12, (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable)
                    {
                        FriendlyName = friendlyName
                    };
                    using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
                    {
                        store.Open(OpenFlags.ReadWrite);
                        store.Add(certificate);
                    }
                    if (!string.IsNullOrEmpty(applicationDataPath))
                    {
                        Directory.CreateDirectory(applicationDataPath);
                        File.WriteAllBytes(Path.Combine(applicationDataPath, friendlyName + ".pfx"), pkcs12);
                    }
                    _certificateThumbprint = certificate.Thumbprint;
                    return certificate.Thumbprint;
                }
            }
        }

        /// <summary>
        /// Removes the certificate with this thumbprint from the machine's personal store.
        /// </summary>
        public static void DeleteIfCertificateExists(string thumbprint)
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);
                foreach (X509Certificate2 certificate in store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false))
                {
                    store.Remove(certificate);
                }
            }
        }

        private static X509Certificate2 GetTrustedSigner(string filePath)
        {
            try
            {
                if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                {
                    Logger.Error("File to verify not found: " + filePath);
                    return null;
                }
                var signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
                using (var chain = new X509Chain())
                {
                    if (!chain.Build(signer))
                    {
                        Logger.Error(string.Format("Signature of {0} does not chain to a trusted root: {1}", filePath,
                            string.Join(", ", chain.ChainStatus.Select(s => s.StatusInformation.Trim()))));
                        return null;
                    }
                }
                return signer;
            }
            catch (Exception ex)
            {
                // An unsigned file lands here: it carries no certificate to read.
                Logger.Error(string.Format("No valid signature on {0}: {1}", filePath, ex.Message));
                return null;
            }
        }

        private static List<string> GetSubjectNames(X509Certificate2 certificate)
        {
            var names = new List<string> { certificate.GetNameInfo(X509NameType.SimpleName, false) ?? string.Empty };
            foreach (string part in certificate.SubjectName.Decode(X500DistinguishedNameFlags.UseNewLines).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = part.IndexOf('=');
                if (separator > 0 && part.Substring(0, separator).Trim() == "O")
                {
                    names.Add(part.Substring(separator + 1).Trim().Trim('"'));
                }
            }
            return names;
        }
    }
}
