/*
 * Builds XML error reports, either from a plain message or from an exception chain with an
 * optional method name and arguments. Each report adds system details from ServiceTagInformation,
 * the user agent, the host IP and the session id, then goes to RemoteLogUpdater.Update for upload
 * unless the caller sets isTriggeredBySA. Exception text collects in the static msgBuilder through
 * the recursive getExceptionData and is cleared after each exception report, so that whole
 * sequence runs under lockException. Failures while building or sending are swallowed, and the
 * caller still gets a string back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Text;
namespace eSupport.Common.Client.Core
{
  public class ErrorLog
  {
    /// <summary>
    /// Shared accumulator that getExceptionData writes into; WriteLog(Exception) empties it in its
    /// finally block so the next report starts from nothing.
    /// </summary>
    private static StringBuilder msgBuilder = new StringBuilder();
    /// <summary>
    /// The message overload and the exception overload take different locks, so a message report
    /// and an exception report can be built at the same time; only exception reports touch
    /// msgBuilder.
    /// </summary>
    private static readonly object lockMessage = new object();
    private static readonly object lockException = new object();
    /// <summary>
    /// Read once when the class is first used; later changes to DorreRaConfig.SAClientVersion are
    /// not seen unless this field is reassigned.
    /// </summary>
    public static string Version = DorreRaConfig.SAClientVersion;
    public static string UserAgent { get; set; }
    /// <summary>
    /// Always returns the input message unchanged, even when building or uploading the report
    /// fails, so a caller can log and reuse the text in one expression.
    /// </summary>
    public static string WriteLog(string message, bool isTriggeredBySA = false)
    {
      lock (ErrorLog.lockMessage)
      {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("<Exception>");
        try
        {
          stringBuilder.Append("<Message>").Append(message).Append("</Message>");
          stringBuilder.Append(ServiceTagInformation.GetSystemInformation(ErrorLog.Version));
          if (!string.IsNullOrEmpty(ErrorLog.UserAgent))
            stringBuilder.Append("<UserAgent>").Append(ErrorLog.UserAgent).Append("</UserAgent>");
          stringBuilder.Append("<HostIP>").Append(Host.GetMyIpAddress()).Append("</HostIP>");
          stringBuilder.Append("<eSuppId>").Append(DorreRaConfig.EsuppSessionId).Append("</eSuppId>");
          stringBuilder.Append("</Exception>");
          // When isTriggeredBySA is true the report is built but never sent, and nothing else uses
          // it.
          if (!isTriggeredBySA)
            RemoteLogUpdater.Update(ServiceTagInformation.GetServiceTag(), "Exception", stringBuilder.ToString());
        }
        catch
        {
        }
        return message;
      }
    }
    /// <summary>
    /// Returns the XML built so far; if a step throws part-way, the caller gets the partial text
    /// without the closing tag, since the exception is swallowed.
    /// </summary>
    public static string WriteLog(Exception ex, string MethodName = "", string[] Parameters = null, bool isTriggeredBySA = false)
    {
      lock (ErrorLog.lockException)
      {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("<Exception>");
        try
        {
          stringBuilder.Append(ErrorLog.getExceptionData(ex));
          stringBuilder.Append(ServiceTagInformation.GetSystemInformation(ErrorLog.Version));
          if (!string.IsNullOrEmpty(MethodName))
            stringBuilder.Append("<Method>").Append(MethodName).Append("</Method>");
          if (Parameters != null && Parameters.Length != 0)
          {
            // Each parameter is followed by ";", so {"a", "b"} becomes "a;b;".
            string arguments = string.Empty;
            foreach (string parameter in Parameters)
              arguments = arguments + parameter + ";";
            stringBuilder.Append("<Arguments>").Append(arguments).Append("</Arguments>");
          }
          if (!string.IsNullOrEmpty(ErrorLog.UserAgent))
            stringBuilder.Append("<UserAgent>").Append(ErrorLog.UserAgent).Append("</UserAgent>");
          stringBuilder.Append("<HostIP>").Append(Host.GetMyIpAddress()).Append("</HostIP>");
          stringBuilder.Append("<eSuppId>").Append(DorreRaConfig.EsuppSessionId).Append("</eSuppId>");
          stringBuilder.Append("</Exception>");
          if (!isTriggeredBySA)
            RemoteLogUpdater.Update(ServiceTagInformation.GetServiceTag(), "Exception", stringBuilder.ToString());
        }
        catch
        {
        }
        finally
        {
          // Clearing happens in finally so that text from a report that failed half-way cannot
          // leak into the next one.
          if (ErrorLog.msgBuilder != null)
            ErrorLog.msgBuilder.Remove(0, ErrorLog.msgBuilder.Length);
        }
        return stringBuilder.ToString();
      }
    }
    /// <summary>
    /// Appends type, message, source, stack trace and Data to the shared builder, then recurses
    /// into InnerException. Every level writes to the same builder, so the innermost call returns
    /// the whole chain, outermost exception first. Taking lockException again on the same thread is
    /// allowed because Monitor locks are reentrant. Data entries are joined as key followed by
    /// value with no separator, so key "id" with value 7 gives "id7".
    /// </summary>
    private static string getExceptionData(Exception ex)
    {
      lock (ErrorLog.lockException)
      {
        string data = string.Empty;
        ErrorLog.msgBuilder.Append("<Type>").Append(ex.GetType()).Append("</Type>");
        ErrorLog.msgBuilder.Append("<Message><![CDATA[").Append(ex.Message).Append("]]></Message>");
        ErrorLog.msgBuilder.Append("<Source><![CDATA[").Append(ex.Source).Append("]]></Source>");
        ErrorLog.msgBuilder.Append("<StackTrace><![CDATA[").Append(ex.StackTrace).Append("]]></StackTrace>");
        if (ex.Data != null && ex.Data.Count > 0)
        {
          foreach (DictionaryEntry dictionaryEntry in ex.Data)
            data = data + dictionaryEntry.Key.ToString() + dictionaryEntry.Value.ToString();
          ErrorLog.msgBuilder.Append("<Data><![CDATA[").Append(data).Append("]]></Data>");
        }
        return ex.InnerException != null ? ErrorLog.getExceptionData(ex.InnerException) : ErrorLog.msgBuilder.ToString();
      }
    }
  }
}
