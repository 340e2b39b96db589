/*
 * Runs an inventory collector executable at ICPath only when its MD5 matches the expected value
 * obtained through DownloadHelper. Its output collects in ICScanResults and is then sent through
 * RemoteLogUpdater as "ScanResultIC". When UtilityFiles.dll sits beside the entry assembly, the
 * collector is started through a launcher type loaded by reflection. Otherwise it is started
 * directly, with both output streams captured through events. A hash mismatch is logged with both
 * values, and any exception is logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
namespace eSupport.Common.Client.Core
{
  public class ScanHelper
  {
    private string ICPath;
    protected StringBuilder ICScanResults;

    public ScanHelper(string filePath)
    {
      this.ICScanResults = new StringBuilder();
      this.ICPath = filePath;
    }

    public void Scan()
    {
      try
      {
        string aInventoryCollectorMd5 = DownloadHelper.GetInventoryCollectorMd5();
        CastingHelper castingHelper = new CastingHelper();
        // The stored expected value is decoded with CastingHelper.DeCastString before comparison;
        // when none is stored, "" is used.
        string expectedMd5 = !string.IsNullOrEmpty(aInventoryCollectorMd5) ? castingHelper.DeCastString(aInventoryCollectorMd5) : "";
        string fileMd5 = InstallHelper.GetFileMd5(this.ICPath);
        if (expectedMd5 == fileMd5)
        {
          string path = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "UtilityFiles.dll");
          if (File.Exists(path))
          {
            Type launcherType = Assembly.LoadFile(path).GetType("Torritix.Services.SupportAssist.UtilityFiles.ServiceWindowLauncher");
            if (launcherType != (Type) null)
            {
              string filePath = this.ICPath;
              MethodInfo launchMethod = launcherType.GetMethod("LaunchProcessAndReadStdOutput");
              if (launchMethod != (MethodInfo) null)
              {
                object result = (object) null;
                ParameterInfo[] parameters = launchMethod.GetParameters();
                object launcher = Activator.CreateInstance(launcherType);
                // A launcher method without parameters is called with no arguments, so no output
                // is captured and an empty result is still sent.
                if (parameters.Length == 0)
                {
                  launchMethod.Invoke(launcher, (object[]) null);
                }
                else
                {
                  int index = 0;
                  // Invoke copies out and ref values back into this array. Positions 2 and 3 are
                  // read afterwards as output text, and position 5 is read as a status code.
                  object[] arguments = new object[8]
                  {
                    (object) filePath,
                    (object) null,
                    (object) null,
                    (object) null,
                    (object) null,
                    (object) 0,
                    (object) true,
                    (object) true
                  };
                  // When the call returns false with status 6, it is retried while index is below
                  // 3. Otherwise the loop ends unless the status is 5, which repeats the call with
                  // no limit. Four straight false/6 results give four calls: three retries raise
                  // index to 3, then 6 is not 5, so the loop breaks.
                  while (true)
                  {
                    result = launchMethod.Invoke(launcher, arguments);
                    if (index < 3 && !Convert.ToBoolean(result))
                    {
                      if (Convert.ToInt32(arguments[5]) == 6)
                      {
                        ++index;
                        continue;
                      }
                    }
                    if (Convert.ToInt32(arguments[5]) != 5)
                      break;
                  }
                  // Text at position 2 is appended before text at position 3, with nothing between
                  // them.
                  if (arguments[2] != null)
                    this.ICScanResults.Append(arguments[2].ToString());
                  if (arguments[3] != null)
                    this.ICScanResults.Append(arguments[3].ToString());
                }
              }
            }
          }
          else
          {
            Process process = new Process()
            {
              StartInfo = {
                FileName = this.ICPath,
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = true,
                RedirectStandardError = true
              }
            };
            // Standard output and standard error lines go into the same builder with no
            // separators. The final null Data appends nothing.
            process.OutputDataReceived += new DataReceivedEventHandler(this.OutputHandler);
            process.ErrorDataReceived += new DataReceivedEventHandler(this.OutputHandler);
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();
          }
          RemoteLogUpdater.Update(ServiceTagInformation.GetServiceTag(), "ScanResultIC", this.ICScanResults.ToString());
        }
        else
          ErrorLog.WriteLog(string.Format("ScanHelper.Scan: AppValue:{0}, ICValue:{1} ", (object) fileMd5, (object) expectedMd5));
      }
      catch (Exception ex)
      {
        ErrorLog.WriteLog(ex, "ScanHelper.Scan");
      }
    }

    private void OutputHandler(object sendingProcess, DataReceivedEventArgs processOutput)
    {
      this.ICScanResults.Append(processOutput.Data);
    }
  }
}
