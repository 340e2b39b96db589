using System;

namespace eSupport.Common.Client.Core
{
    public class DsdFileInfo
    {
        /// <summary>
        /// file name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// file size
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// file path on local drive This property is only used during file security check, not passed to server.
        /// </summary>
        public string Location { get; set; }


        /// <summary>
        /// SHA256 of the file, DSD calcaulate this hash on client side.
        /// </summary>
        public string Sha256 { get; set; }

        /// <summary>
        /// SHA1 of the file,client side.
        /// </summary>
        public string Sha1 { get; set; }

        /// <summary>
        /// MD5 of the file,client side.
        /// </summary>
        public string MD5 { get; set; }

        /// <summary>
        /// File publisher name,client side.
        /// </summary>
        public string PublisherName { get; set; }

        /// <summary>
        /// DateTime this file is downLoaded.
        /// </summary>
        public DateTime? TimeDownloaded { get; set; }
    }
}
