/*
 * Supplies out-of-band product parameters and the helpers that fill them. A caller records the
 * download opt-in and warranty end date on an OutOfBandTorritixParameters instance. The Add
 * helpers then copy these values into a string map under the keys "dl" and "wr". The file also
 * turns JsonHelper settings into the optional wrapper types.
 */
namespace Telemetry
{
  using AddOn.Interfaces;
  using Argu;
  using Common;
  using Common.Utilities;
  using Common.Utilities.FSharp;
  using Microsoft.FSharp.Core;
  using NLog;
  using PhobosTelemetry;
  using System;
  using System.Linq;

  public static partial class TelemetryHelper
  {

    #region Manual Telemetry msg sent from the diag

    [Serializable]
    public partial class OutOfBandTorritixParameters :  IOutOfBandProductParameterProvider
    {
      internal FSharpOption<string> saaVersion;
      internal Object mDownloadUserOptinLock;
      internal Object mWarrantyEndDateLock;
      /// <summary>
      /// None means no opt-in choice has been recorded yet; AddDownloadOptin treats that the same
      /// as true.
      /// </summary>
      internal FSharpOption<bool> mDownloadUserOptin;
      internal FSharpOption<DateTime> mWarrantyEndDate;
    }

    internal static void SetDownloadUserOptin(TelemetryHelper.OutOfBandTorritixParameters parameters, bool b, Unit unit)
    {
      // Overwrites any earlier choice; the latest call wins.
      parameters.mDownloadUserOptin = FSharpOption<bool>.Some(b);
      
      // %A prints the option itself, so the log shows text such as "Some true".
      global::Logger.Log.Info(PrintfModule.PrintFormatToStringThen<FSharpFunc<FSharpOption<bool>, string>>(new PrintfFormat<FSharpFunc<FSharpOption<bool>, string>, Unit, string, string, FSharpOption<bool>>("Updated OOB download parameter to: %A")).Invoke(parameters.mDownloadUserOptin));
    }

    internal static void AddWarrantyEndDate(TelemetryHelper.OutOfBandTorritixParameters parameters, MapStringString p, Unit unit)
    {
      FSharpOption<DateTime> v = parameters.mWarrantyEndDate;
      // With no warranty date the map gets no "wr" entry at all.
      if (v == null)
      {
        return;
      }
      DateTime v2 = v.Value;
      // DateTime.ToString uses the current culture, so the text format depends on the machine's
      // settings.
      p.Add("wr", v2.ToString());

    }

    internal static void AddDownloadOptin(TelemetryHelper.OutOfBandTorritixParameters parameters, MapStringString p, Unit unit)
    {
      FSharpOption<bool> optin = parameters.mDownloadUserOptin;
      // Only an explicit Some false yields "false"; None and Some true both yield "true", so "dl"
      // is always added.
      string value = (optin != null && !optin.Value) ? "false" : "true";
      p.Add("dl", value);
    }
    #endregion

    /// <summary>
    /// TorritixThrottleConfigUrl is the url to determine if telemetry sending to 'Link'
    /// is allowed.
    /// </summary>
    public const string TorritixThrottleConfigUrl = "https://content.vendor-portal.example/mstr/extras/TelemetryThrottleConfig.xml";

    #region Json Settings

    /// <summary>
    /// The Value case becomes a set optional; any other case of the setting becomes none. The bool
    /// and uint converters below follow the same rule.
    /// </summary>
    public static optionalString jsonSettingStringToOptional(global::JsonHelper.JsonSetting<string> setting)
    {
      if (setting is global::JsonHelper.JsonSetting<string>.Value value)
      {
        return optionalString.makeOptional(value.Item);
      }
      return optionalString.none();
    }

    public static optionalBool jsonSettingBoolToOptional(global::JsonHelper.JsonSetting<bool> setting)
    {
      if (setting is global::JsonHelper.JsonSetting<bool>.Value value)
      {
        return optionalBool.makeOptional(value.Item);
      }
      return optionalBool.none();
    }
    public static optionalUint32 jsonSettingUintToOptional(global::JsonHelper.JsonSetting<uint> setting)
    {
      if (setting is global::JsonHelper.JsonSetting<uint>.Value value)
      {
        return optionalUint32.makeOptional(value.Item);
      }
      return optionalUint32.none();
    }



    #endregion
  }
}
