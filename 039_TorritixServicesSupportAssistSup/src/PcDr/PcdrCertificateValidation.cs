namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr
{
    using System.IO.Pipes;
    using System.Diagnostics;
    using System.IO;
    using SecurityUtility;
    using System.Runtime.InteropServices;
    using System;
    using System.Collections.Generic;
    using Torritix.Services.SupportAssist.Logger;

    /// <summary>
    /// Checks that the process serving a named pipe runs an executable whose signature has one of
    /// the allowed subjects.
    /// </summary>
    public class PcdrCertificateValidation : IPcdrCertificateValidation
    {
        #region Constants
        // Anchored to the whole signer name (CN or O), so a name that merely contains one of
        // these does not pass.
        private const string PCDRCERTIFICATESUBJECT = @"^PC-Doctor, Inc\.$";
        private const string MSCERTIFICATESUBJECT = @"^Microsoft Corporation$";
        private const string DELLCERTIFICATESUBJECT = @"^Torritix Inc\.?$";

        private const string SIMULATTORNAMEPIPENAME = "3F0B6FFA8D9A4C5F83CBDF981721B831";

        #endregion

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(PcdrCertificateValidation), "");
        
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool GetNamedPipeServerProcessId(IntPtr Pipe, out uint ClientProcessId);

        /// <summary>
        /// Check the signature and subject of the pipe server's executable
        /// Get process id from pipestream object
        /// Get file path from process id
        /// </summary>
        public bool IsValidCertificate(NamedPipeClientStream pipeStream, string hashCode)
        {
            bool isVerified = false;
            try
            {
                uint serverProcessId;
                // The return value is not checked; on failure serverProcessId keeps what the call
                // left in it, and GetProcessById may then fail or find another process.
                bool returnValue = GetNamedPipeServerProcessId(pipeStream.SafePipeHandle.DangerousGetHandle(), out serverProcessId);
                // Reading MainModule of a process that has exited or is protected throws, and the
                // catch turns that into false.
                Process process = Process.GetProcessById((int)serverProcessId);
                if (!File.Exists(process.MainModule.FileName))
                    return isVerified;

                // An executable passes if its signature matches any one of the three subjects in
                // the list.
                isVerified = CertificateUtility.ValidateCertificateSignatureAndSubject(process.MainModule.FileName, new List<string>() { PCDRCERTIFICATESUBJECT, DELLCERTIFICATESUBJECT ,MSCERTIFICATESUBJECT });

            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception at verify Certificate : {0}", ex.Message));
                // Every error is reported as false, so callers cannot tell a failed lookup from a
                // failed signature check.
                return false;
            }
            return isVerified;
        }
    }
}
