// The agent's self-signed websocket certificate for 127.0.0.1, made with Mono's own X.509 builder (CertificateRequest is
// missing under Mono) and trusted where Mono's websocket client looks; the agent test project links this file too.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SupportAssistAppWire.Tests
{
    public static class AgentCertificate
    {
        /// <summary>
        /// A new certificate (CN and address 127.0.0.1): written to certificatePath, trusted in Mono's root store under
        /// trustFolder (Mono's websocket client checks the server against the trusted roots only), and returned with its
        /// key as PKCS#12 (empty password), the agent's .pfx.
        /// </summary>
        public static byte[] Create(string trustFolder, string certificatePath)
        {
            var key = new RSACryptoServiceProvider(2048);
            var builder = new Mono.Security.X509.X509CertificateBuilder(3)
            {
                SerialNumber = Guid.NewGuid().ToByteArray(),
                IssuerName = "CN=127.0.0.1",
                SubjectName = "CN=127.0.0.1",
                NotBefore = DateTime.UtcNow.AddDays(-1),
                NotAfter = DateTime.UtcNow.AddDays(1),
                SubjectPublicKey = key,
                Hash = "SHA256"
            };
            builder.Extensions.Add(new Mono.Security.X509.Extensions.SubjectAltNameExtension(null, new[] { "127.0.0.1" }, new[] { "127.0.0.1" }, null));
            byte[] certificate = builder.Sign(key);
            File.WriteAllBytes(certificatePath, certificate);

            // OpenSSL's hashed name of the subject: SHA-1 of its canonical DER (SET { SEQUENCE { CN, UTF8String } }).
            byte[] canonical = new byte[] { 0x31, 0x12, 0x30, 0x10, 0x06, 0x03, 0x55, 0x04, 0x03, 0x0c, 0x09 };
            byte[] hash;
            using (var sha1 = SHA1.Create())
                hash = sha1.ComputeHash(Combine(canonical, Encoding.ASCII.GetBytes("127.0.0.1")));
            Directory.CreateDirectory(trustFolder);
            File.WriteAllText(Path.Combine(trustFolder, (hash[0] | hash[1] << 8 | hash[2] << 16 | hash[3] << 24).ToString("x8") + ".0"),
                "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(certificate, Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");

            var pkcs12 = new Mono.Security.X509.PKCS12 { Password = string.Empty };
            pkcs12.AddCertificate(new Mono.Security.X509.X509Certificate(certificate));
            pkcs12.AddPkcs8ShroudedKeyBag(key);
            return pkcs12.GetBytes();
        }

        private static byte[] Combine(byte[] first, byte[] second)
        {
            var all = new byte[first.Length + second.Length];
            first.CopyTo(all, 0);
            second.CopyTo(all, first.Length);
            return all;
        }
    }
}
