/*
 * Finds the ID of the process that owns a TCP connection. It runs netstat -no from the system
 * directory and scans the text output. RunAppWithOutput starts a hidden process, returns its
 * standard output, and shows any error output or launch exception in a message box before logging
 * it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
namespace eSupport.Common.Client.Core
{
  public class ProcessHelper
  {
    public long GetProcessId(string localPort, string remotePort)
    {
      long result = -1;
      string InputData = string.Empty;
      string AppPath = Path.Combine(Environment.SystemDirectory, "netstat.exe");
      string myApplication = AppPath;
      string arguments = "-no";
      InputData = this.RunAppWithOutput(myApplication, arguments);
      char[] lineSeparators = new char[2]{ '\r', '\n' };
      string[] lines = InputData.Split(lineSeparators, StringSplitOptions.RemoveEmptyEntries);
      char[] columnSeparators = new char[1]{ ' ' };
      for (int index = lines.Length - 1; index > 0; --index)
      {
        string line = lines[index].Replace("\t", " ");
        // The cheap Contains test filters lines before they are split, and the column EndsWith
        // tests then confirm the match.
        if (line.Contains(localPort) && line.Contains(remotePort))
        {
          string[] columns = line.Split(columnSeparators, StringSplitOptions.RemoveEmptyEntries);
          if (columns[1].EndsWith(remotePort) && columns[2].EndsWith(localPort))
          {
            result = Convert.ToInt32(columns[4]);
            break;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Returns "" when the path has no directory part, because that directory is used as the
    /// working directory.
    /// </summary>
    private string RunAppWithOutput(string myApplication, string arguments)
    {
      string InputData = string.Empty;
      string directoryName = Path.GetDirectoryName(myApplication);
      if (string.IsNullOrEmpty(directoryName))
        return "";
      string FileName = myApplication;
      if (string.IsNullOrEmpty(FileName))
        return "";
      ProcessStartInfo startInfo = new ProcessStartInfo()
      {
        UseShellExecute = false,
        ErrorDialog = true,
        RedirectStandardError = true,
        RedirectStandardOutput = true,
        WorkingDirectory = directoryName,
        StandardOutputEncoding = Encoding.UTF8,
        WindowStyle = ProcessWindowStyle.Hidden,
        Arguments = arguments,
        CreateNoWindow = true
      };
      if (!string.IsNullOrEmpty(FileName))
        startInfo.FileName = FileName;
      try
      {
        using (Process process = Process.Start(startInfo))
        {
          process.EnableRaisingEvents = true;
          // Standard output is read to the end before standard error, and WaitForExit only runs
          // after both streams are finished.
          InputData = process.StandardOutput.ReadToEnd();
          string errorOutput = process.StandardError.ReadToEnd();
          if (!string.IsNullOrEmpty(errorOutput))
          {
            // When the helper executable sits beside the entry assembly, the box uses
            // ServiceNotification so it can appear from a service context; otherwise a plain box
            // is shown.
            if (File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "FileDialogHelper.exe")))
              MessageBox.Show(errorOutput, "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
            else
              MessageBox.Show(errorOutput);
            ErrorLog.WriteLog(errorOutput);
          }
          process.WaitForExit();
        }
      }
      catch (Exception ex)
      {
        if (File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "FileDialogHelper.exe")))
          MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
        else
          MessageBox.Show(ex.Message);
        ErrorLog.WriteLog(ex);
      }
      return InputData;
    }
  }
}
