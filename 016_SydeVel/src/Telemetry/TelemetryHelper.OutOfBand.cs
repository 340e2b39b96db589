namespace Telemetry
{
  using System;
  using Common;
  using Microsoft.FSharp.Core;

  public static partial class TelemetryHelper
  {
    /// <summary>
    /// The product parameters of the out-of-band telemetry request: the client's version ("sv"),
    /// the user's download opt-in ("dl") and the warranty end date ("wr").
    /// </summary>
    public partial class OutOfBandTorritixParameters
    {
      public OutOfBandTorritixParameters()
      {
        mDownloadUserOptinLock = new object();
        mWarrantyEndDateLock = new object();
      }

      public override MapStringString parameters()
      {
        var p = new MapStringString();
        if (saaVersion != null)
        {
          p.Add("sv", saaVersion.Value);
        }
        lock (mDownloadUserOptinLock)
        {
          AddDownloadOptin(this, p, null);
        }
        lock (mWarrantyEndDateLock)
        {
          AddWarrantyEndDate(this, p, null);
        }
        return p;
      }
    }

    /// <summary>The parameters the service's out-of-band provider reports.</summary>
    public static readonly OutOfBandTorritixParameters outOfBandParameters = new OutOfBandTorritixParameters();

    /// <summary>Keeps what the client told (SAASettings) for the out-of-band request; None leaves a value as it was.</summary>
    public static void updateOutOfBandParameters(FSharpOption<string> saaVersion, FSharpOption<bool> downloadOptin, FSharpOption<DateTime> warrantyEndDate)
    {
      if (saaVersion != null)
      {
        outOfBandParameters.saaVersion = saaVersion;
      }
      if (downloadOptin != null)
      {
        lock (outOfBandParameters.mDownloadUserOptinLock)
        {
          SetDownloadUserOptin(outOfBandParameters, downloadOptin.Value, null);
        }
      }
      if (warrantyEndDate != null)
      {
        lock (outOfBandParameters.mWarrantyEndDateLock)
        {
          outOfBandParameters.mWarrantyEndDate = warrantyEndDate;
        }
      }
    }
  }
}
