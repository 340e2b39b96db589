using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// Proxy details as the user types them (user name as "DOMAIN\user", password, address), used by the
    /// agent's connectivity check (033) and the installer's proxy form (040).
    /// </summary>
    public static class ProxyExtensions
    {
        /// <summary>
        /// The domain of "DOMAIN\user"; empty when the name has no domain.
        /// </summary>
        public static string GetProxyDomain(this string userName)
        {
            int separator = (userName ?? string.Empty).IndexOf('\\');
            return separator < 0 ? string.Empty : userName.Substring(0, separator);
        }

        /// <summary>
        /// The user of "DOMAIN\user"; the whole name when it has no domain.
        /// </summary>
        public static string GetProxyUserName(this string userName)
        {
            int separator = (userName ?? string.Empty).IndexOf('\\');
            return separator < 0 ? userName ?? string.Empty : userName.Substring(separator + 1);
        }

        public static SecureString ToSecureString(this string text)
        {
            var secure = new SecureString();
            foreach (char c in text ?? string.Empty)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }

        public static string SecureStrToString(this SecureString secure)
        {
            if (secure == null)
            {
                return string.Empty;
            }
            IntPtr text = Marshal.SecureStringToGlobalAllocUnicode(secure);
            try
            {
                return Marshal.PtrToStringUni(text) ?? string.Empty;
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(text);
            }
        }

        /// <summary>
        /// The address with its %XX escapes decoded.
        /// </summary>
        public static string ToDecodedString(this string text)
        {
            return Uri.UnescapeDataString(text ?? string.Empty);
        }
    }
}
