/*
 * Exposes the file and JSON NLog loggers held by RalsaRa.LoggerHolder, and fills the "bdid" layout
 * variable with the build id once it is available.
 */
using Microsoft.FSharp.Core;
using NLog;
using _Reaver.FS;
using PhobosTelemetry;

public static class Logger
{
  public static NLog.Logger Log { get { return RalsaRa.LoggerHolder.FileLogger; } }
  public static NLog.Logger LogTorritixJSONMessage { get { return RalsaRa.LoggerHolder.JsonLogger; } }

  public static void initializeLogger()
  {
    // Runs only when a build id exists and an NLog configuration is loaded;
    // ReconfigExistingLoggers makes already created loggers pick up the new variable.
    OptionModule.Iterate(FSharpFunc<string, Unit>.FromConverter(bdid => {
      if (null != LogManager.Configuration)
      {
        LogManager.Configuration.Variables["bdid"] = new NLog.Layouts.SimpleLayout(bdid);
        LogManager.ReconfigExistingLoggers();
      }
      return null;
    }), BuildHelper.getBDID());
  }
}
