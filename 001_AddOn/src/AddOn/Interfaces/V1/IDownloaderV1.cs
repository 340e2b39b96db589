/*
 * Declares a download contract with blocking byte-array and string fetches that yield F# options,
 * plus an F# async file download that reports progress through a callback sampled at a given
 * millisecond interval.
 */
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Net;

namespace AddOn.Interfaces.V1
{
    public interface IDownloaderV1
    {
        FSharpOption<byte[]> DownloadByteArray(Uri destUrl);
        FSharpOption<string> DownloadString(Uri destUrl);

        FSharpAsync<FSharpOption<Tuple<bool, Exception>>> DownloadFileWebClientAsync
        (
            string address,
            string filePath,
            FSharpFunc<DownloadProgressChangedEventArgs, Unit> progressUpdateHandler,
            int progressUpdateSampleTimeMs,
            string trackingId,
            UInt64 trackingVersion
        );
    }
}
