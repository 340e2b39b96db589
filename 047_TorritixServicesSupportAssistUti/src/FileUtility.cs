using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Torritix.Services.SupportAssist.UtilityFiles
{
    public static class FileUtility
    {
        /// <summary>
        /// Copies a file, overwriting the destination.
        /// </summary>
        public static void CopyFile(string sourceFile, string destinationFile)
        {
            File.Copy(sourceFile, destinationFile, true);
        }

        /// <summary>
        /// Moves a file, replacing the destination when it exists.
        /// </summary>
        public static void MoveFile(string sourceFile, string destinationFile)
        {
            if (File.Exists(destinationFile))
            {
                File.Delete(destinationFile);
            }
            File.Move(sourceFile, destinationFile);
        }

        public static void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Creates an empty file (truncating an existing one).
        /// </summary>
        public static void CreateFile(string filePath)
        {
            File.Create(filePath).Dispose();
        }

        public static byte[] GetByteStream(string filePath)
        {
            return File.ReadAllBytes(filePath);
        }

        /// <summary>
        /// Writes the object as UTF-8 XML to the file, replacing its content.
        /// </summary>
        public static void SerializerUTF8(Type type, object content, string filePath)
        {
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
            using (var writer = XmlWriter.Create(filePath, settings))
            {
                new XmlSerializer(type).Serialize(writer, content);
            }
        }
    }
}
