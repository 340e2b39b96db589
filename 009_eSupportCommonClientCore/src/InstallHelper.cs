/*
 * Keeps a static registry, ValidDrivers, of downloaded files keyed by a normalized path, and
 * decides whether a registered file may be installed. AddFile and RemoveFile maintain the
 * registry. CanInstallDownloadedFile requires the file to be registered, still present and
 * unchanged in name and key, and then to pass WintrustCheck. WintrustCheck accepts a verified
 * embedded signature. For registered .exe, .msi, .cab or .iso files it also accepts a hash match
 * against the value listed in Drivers.xml. The remaining helpers read hashes, sizes, creation
 * times and certificate fields, and return empty or zero values on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace eSupport.Common.Client.Core
{
  public class InstallHelper
  {
    /// <summary>
    /// Keyed by the file path with both '\' and '/' turned into '$', so "C:\d\x.exe" is stored as
    /// "C:$d$x.exe". The value holds the file name and, once FetchHash has run, the listed hashes.
    /// Access is not synchronized.
    /// </summary>
    public static Dictionary<string, DsdFileInfo> ValidDrivers = new Dictionary<string, DsdFileInfo>();
    private const string md5 = "MD5";
    private const string sha1 = "SHA1";
    private const string sha256 = "SHA256";
    /// <summary>
    /// Only files with these extensions, compared in lower case, may fall back to the listed-hash
    /// check when the signature check fails.
    /// </summary>
    private static List<string> validFileExtension = new List<string>()
    {
      ".exe",
      ".msi",
      ".cab",
      ".iso"
    };

    /// <summary>
    /// Returns null when the file does not exist. Otherwise it returns Location in key form and
    /// Name as the last path segment. An exception after construction returns the partly filled
    /// object.
    /// </summary>
    private static DsdFileInfo GetFileCheckPoint(string filePath)
    {
      DsdFileInfo dsdFileInfo = new DsdFileInfo();
      try
      {
        if (!File.Exists(filePath))
          return (DsdFileInfo) null;
        filePath = filePath.Replace('\\', '/');
        dsdFileInfo.Location = filePath.Replace('/', '$');
        dsdFileInfo.Name = InstallHelper.GetFileName(filePath);
      }
      catch
      {
      }
      return dsdFileInfo;
    }

    /// <summary>
    /// Adding a path that is already registered replaces the old entry, so the stored info always
    /// reflects the latest call.
    /// </summary>
    public static void AddFile(string filePath)
    {
      DsdFileInfo fileCheckPoint = InstallHelper.GetFileCheckPoint(filePath);
      if (fileCheckPoint == null)
        return;
      if (InstallHelper.ValidDrivers.ContainsKey(fileCheckPoint.Location))
        InstallHelper.ValidDrivers.Remove(fileCheckPoint.Location);
      InstallHelper.ValidDrivers.Add(fileCheckPoint.Location, fileCheckPoint);
    }

    public static void RemoveFile(string filePath)
    {
      DsdFileInfo fileCheckPoint = InstallHelper.GetFileCheckPoint(filePath);
      // When the file is already gone, the key is derived from the raw path the same way, so
      // deleted files can still be unregistered.
      string location = fileCheckPoint != null ? fileCheckPoint.Location : filePath.Replace('\\', '/').Replace('/', '$');
      if (!InstallHelper.ValidDrivers.ContainsKey(location))
        return;
      InstallHelper.ValidDrivers.Remove(location);
    }

    /// <summary>
    /// Every failure returns false and writes a message to ErrorLog. The name, location, trust and
    /// existence failures carry codes 1001, 1002, 1003 and 1005.
    /// </summary>
    public static bool CanInstallDownloadedFile(string fileLocation)
    {
      string location = fileLocation.Replace("//", "/");
      // Normalization: "//" collapses to "/", slashes become '$', double quotes become '&' and are
      // trimmed from the ends, and backslashes become '$'. For example, "\"C:\d\x.exe\"" gives key
      // "C:$d$x.exe".
      string key = location.Replace('/', '$').Replace('"', '&').Trim('&').Replace('\\', '$');
      // Rebuilds a forward-slash path from the key for the file-system checks, so the example
      // above becomes "C:/d/x.exe".
      string path = key.Replace('$', '/');
      if (InstallHelper.ValidDrivers != null && InstallHelper.ValidDrivers.Count > 0 && InstallHelper.ValidDrivers.ContainsKey(key))
      {
        DsdFileInfo fileCheckPoint = InstallHelper.GetFileCheckPoint(path);
        DsdFileInfo dsdFileInfo;
        if (InstallHelper.ValidDrivers.TryGetValue(key, out dsdFileInfo))
        {
          // fileCheckPoint is null when the file is missing, so this existence check must come
          // before its fields are read.
          if (File.Exists(path))
          {
            if (dsdFileInfo.Name != fileCheckPoint.Name)
            {
              ErrorLog.WriteLog(string.Format("1001: Installing file name is modified:install file name {0}, Downloaded file name {1} !", (object) fileCheckPoint.Name, (object) dsdFileInfo.Name));
              return false;
            }
            if (dsdFileInfo.Location != fileCheckPoint.Location)
            {
              ErrorLog.WriteLog(string.Format("1002: Installing file Location is modified:install file Location {0}, Downloaded file Location {1} !", (object) fileCheckPoint.Location, (object) dsdFileInfo.Location));
              return false;
            }
            if (InstallHelper.WintrustCheck(path))
              return true;
            ErrorLog.WriteLog(string.Format("1003: Installing File not from a trusted source {0} - {1}!", (object) fileCheckPoint.Name, (object) path));
            return false;
          }
          ErrorLog.WriteLog(string.Format("1005: Installing File not found {0}!", (object) path));
          return false;
        }
        ErrorLog.WriteLog(string.Format("InstallHelper.CanInstallDownloadedFile check failed due to file not in the ValidFiles Dictionary {0}", (object) path));
        return false;
      }
      ErrorLog.WriteLog(string.Format("InstallHelper.CanInstallDownloadedFile check failed due to ValidFiles Dictionary flushed or empty {0}", (object) path));
      return false;
    }

    /// <summary>
    /// Looks up Drivers.xml under ResourcePath\Resources and takes the first File element whose
    /// FileName contains the name. If there is none, it drops the last "_suffix" before the
    /// extension and searches again, so "drv_A01.exe" is retried as "drv.exe". Missing hash
    /// attributes become "". It returns false when the XML file is absent, no element matches, or
    /// anything throws; a throw is also logged.
    /// </summary>
    private static bool FetchHash(DsdFileInfo dsdFile)
    {
      try
      {
        string resourceFolder = string.Format("{0}\\Resources", (object) DorreRaConfig.ResourcePath);
        string driversFile = string.Format("{0}\\{1}.xml", (object) resourceFolder, (object) "Drivers");
        if (File.Exists(driversFile))
        {
          XmlDocument xmlDocument = new XmlDocument();
          xmlDocument.Load(driversFile);
          string fileName = dsdFile.Name;
          string xpath = "/Product/Drivers/Driver/File[contains (@FileName,'" + fileName + "')]";
          XmlNode xmlNode = xmlDocument.SelectSingleNode(xpath);
          if (xmlNode == null)
          {
            string[] nameParts = fileName.Split('_');
            string suffix = nameParts[nameParts.Length - 1].Split('.')[0];
            fileName = fileName.Replace(string.Format("_{0}", (object) suffix), "");
            xpath = "/Product/Drivers/Driver/File[contains (@FileName,'" + fileName + "')]";
            xmlNode = xmlDocument.SelectSingleNode(xpath);
          }
          if (xmlNode != null)
          {
            XmlAttribute attribute1 = xmlNode.Attributes["Sha1"];
            XmlAttribute attribute2 = xmlNode.Attributes["Sha256"];
            XmlAttribute attribute3 = xmlNode.Attributes["Md5Hash"];
            dsdFile.Sha1 = attribute1 != null ? attribute1.Value : "";
            dsdFile.Sha256 = attribute2 != null ? attribute2.Value : "";
            dsdFile.MD5 = attribute3 != null ? attribute3.Value : "";
            return true;
          }
        }
      }
      catch (Exception ex)
      {
        ErrorLog.WriteLog(ex, "FetchHash", new string[1]
        {
          string.Format("driverFile-{0}", (object) dsdFile.Name)
        });
      }
      return false;
    }

    /// <summary>
    /// Returns true when the embedded signature verifies. Otherwise only a registered file with a
    /// listed extension gets the hash fallback, and its result is returned directly. An
    /// unregistered file or one with another extension returns false without a log entry. An
    /// exception is logged, and the method returns whatever flag held at that point.
    /// </summary>
    public static bool WintrustCheck(string fileLocation)
    {
      bool flag = false;
      try
      {
        if (!string.IsNullOrWhiteSpace(fileLocation))
        {
          flag = WinTrustHelper.VerifyEmbeddedSignature(fileLocation);
          if (!flag)
          {
            string location = fileLocation.Replace("//", "/");
            // Uses the same key normalization as CanInstallDownloadedFile, so both methods find
            // the same registry entry for a given path.
            string key = location.Replace('/', '$').Replace('"', '&').Trim('&').Replace('\\', '$');
            DsdFileInfo dsdFile;
            if (InstallHelper.ValidDrivers.TryGetValue(key, out dsdFile))
            {
              FileInfo fileInfo = new FileInfo(fileLocation);
              string extension = fileInfo.Extension.ToLower();
              if (InstallHelper.validFileExtension.Contains(extension))
              {
                if (InstallHelper.FetchHash(dsdFile) && InstallHelper.ValidateListedHash(fileLocation, dsdFile))
                  return true;
                ErrorLog.WriteLog(string.Format("1004: InstallFailed SHA256-{0} SHA1-{1} MD5-{2} -{3} -{4}!", (object) dsdFile.Sha256, (object) dsdFile.Sha1, (object) dsdFile.MD5, (object) fileLocation, (object) fileInfo.Name));
                return false;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        ErrorLog.WriteLog(ex, "InstallHelper.WintrustCheck", new string[1]
        {
          "Authenticode check failed for file-" + fileLocation
        });
      }
      return flag;
    }

    /// <summary>
    /// Splits only on '/', so callers must convert backslashes first, as GetFileCheckPoint does.
    /// "C:/d/x.exe" gives "x.exe".
    /// </summary>
    private static string GetFileName(string fileLocation)
    {
      try
      {
        if (!string.IsNullOrEmpty(fileLocation))
        {
          string[] strArray = fileLocation.Split('/');
          if (strArray != null)
          {
            if (strArray.Length != 0)
              return strArray[strArray.Length - 1];
          }
        }
      }
      catch
      {
        return string.Empty;
      }
      return string.Empty;
    }

    private static bool ValidateMD5(string filename, string fileMD5)
    {
      return InstallHelper.CalculateHash("MD5", filename).Equals(fileMD5);
    }

    /// <summary>
    /// Two lowercase hex digits per byte, so {0x0A, 0xFF} becomes "0aff".
    /// </summary>
    private static string BytesToString(byte[] hashValue)
    {
      string result = "";
      foreach (byte h in hashValue)
        result += h.ToString("x2");
      return result;
    }

    /// <summary>
    /// Returns "" for an unrecognized type or when the file cannot be read; a read failure is also
    /// logged. The digest is lowercase hex, and callers compare it with case-sensitive Equals, so
    /// listed hashes must be lowercase to match.
    /// </summary>
    private static string CalculateHash(string type, string filename)
    {
      try
      {
        string input = "";
        if (type != null)
        {
          switch (type)
          {
            case "MD5":
              MD5 md5 = MD5.Create();
              using (FileStream fileStream = File.OpenRead(filename))
              {
                fileStream.Position = 0L;
                input = InstallHelper.BytesToString(md5.ComputeHash((Stream) fileStream));
                break;
              }
            case "SHA1":
              SHA1 shA1 = System.Security.Cryptography.SHA1.Create();
              using (FileStream fileStream = File.OpenRead(filename))
              {
                fileStream.Position = 0L;
                input = InstallHelper.BytesToString(shA1.ComputeHash((Stream) fileStream));
                break;
              }
            case "SHA256":
              SHA256 shA256 = SHA256.Create();
              using (FileStream fileStream = File.OpenRead(filename))
              {
                fileStream.Position = 0L;
                input = InstallHelper.BytesToString(shA256.ComputeHash((Stream) fileStream));
                break;
              }
          }
        }
        return input;
      }
      catch (Exception ex)
      {
        ErrorLog.WriteLog(ex, "InstallHelper.CalculateHash", new string[1]
        {
          string.Format("type:{0}-File:{1}", (object) type, (object) filename)
        });
      }
      return "";
    }

    private static bool ValidateSHA1(string filename, string fileSHA1)
    {
      return InstallHelper.CalculateHash("SHA1", filename).Equals(fileSHA1);
    }

    private static bool ValidateSHA256(string filename, string fileSHA256)
    {
      return InstallHelper.CalculateHash("SHA256", filename).Equals(fileSHA256);
    }

    /// <summary>
    /// Uses only the strongest hash that is listed: SHA256, then SHA1, then MD5. A wrong SHA256 is
    /// not rescued by a correct MD5, and when all three are blank the result is false.
    /// </summary>
    private static bool ValidateListedHash(string filename, DsdFileInfo dsdFile)
    {
      if (!string.IsNullOrWhiteSpace(dsdFile.Sha256))
        return InstallHelper.ValidateSHA256(filename, dsdFile.Sha256);
      if (!string.IsNullOrWhiteSpace(dsdFile.Sha1))
        return InstallHelper.ValidateSHA1(filename, dsdFile.Sha1);
      return !string.IsNullOrWhiteSpace(dsdFile.MD5) && InstallHelper.ValidateMD5(filename, dsdFile.MD5);
    }

    /// <summary>
    /// Returns true as soon as any of the three digests can be computed, which in practice means
    /// the file is readable; nothing is compared against an expected value.
    /// </summary>
    public static bool VerifyFileHash(string filename)
    {
      if (!string.IsNullOrWhiteSpace(InstallHelper.CalculateHash("MD5", filename)) || !string.IsNullOrWhiteSpace(InstallHelper.CalculateHash("SHA1", filename)))
        return true;
      return !string.IsNullOrWhiteSpace(InstallHelper.CalculateHash("SHA256", filename));
    }

    /// <summary>
    /// Produces the same lowercase hex form as BytesToString. FileMode.Open fails for a missing
    /// file, which returns "".
    /// </summary>
    public static string GetFileMd5(string fileName)
    {
      try
      {
        FileStream inputStream = new FileStream(fileName, FileMode.Open);
        byte[] hash = new MD5CryptoServiceProvider().ComputeHash((Stream) inputStream);
        inputStream.Close();
        StringBuilder stringBuilder = new StringBuilder();
        for (int index = 0; index < hash.Length; ++index)
          stringBuilder.Append(hash[index].ToString("x2"));
        return stringBuilder.ToString();
      }
      catch
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Returns 0 on any error, which cannot be told apart from an empty file.
    /// </summary>
    public static long GetFileSize(string location)
    {
      try
      {
        return new FileInfo(location).Length;
      }
      catch
      {
        return 0;
      }
    }

    /// <summary>
    /// Returns null when the file information cannot be read.
    /// </summary>
    public static DateTime? GetTimeDownloaded(string location)
    {
      try
      {
        return new DateTime?(new FileInfo(location).CreationTime);
      }
      catch
      {
        return new DateTime?();
      }
    }

    /// <summary>
    /// Returns the subject of the signing certificate, or "" when the file is unsigned or cannot be
    /// read.
    /// </summary>
    public static string GetCertificateSubjectName(string filePath)
    {
      try
      {
        X509Certificate fromSignedFile = X509Certificate.CreateFromSignedFile(filePath);
        if (fromSignedFile != null)
          return fromSignedFile.Subject;
      }
      catch
      {
        return string.Empty;
      }
      return string.Empty;
    }

    /// <summary>
    /// Returns the Issuer field of the signing certificate, not the subject, and "" when the file
    /// is missing, unsigned or unreadable.
    /// </summary>
    private static string GetFilePublisherName(string filePath)
    {
      try
      {
        if (File.Exists(filePath))
        {
          X509Certificate fromSignedFile = X509Certificate.CreateFromSignedFile(filePath);
          if (fromSignedFile != null)
            return fromSignedFile.Issuer;
        }
        return string.Empty;
      }
      catch
      {
        return string.Empty;
      }
    }
  }
}
