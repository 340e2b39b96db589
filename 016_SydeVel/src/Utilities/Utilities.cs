using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

/// <summary>Option helpers the message parsers chain with Choice.</summary>
public static class Option
{
    /// <summary>Some value gives Choice1Of2 value; None gives Choice2Of2 error.</summary>
    public static FSharpChoice<T, E> toChoice<T, E>(FSharpOption<T> option, E error) =>
        option == null ? FSharpChoice<T, E>.NewChoice2Of2(error) : FSharpChoice<T, E>.NewChoice1Of2(option.Value);

    /// <summary>Choice1Of2 value gives Some value, Choice2Of2 gives None.</summary>
    public static FSharpOption<T> ofChoice<T, E>(FSharpChoice<T, E> choice) => FSharpx.Option.ofChoice(choice);
}

public static class StringUtil
{
    public static class String
    {
        public static FSharpOption<int> toInt(string s) =>
            int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? FSharpOption<int>.Some(v) : null;

        /// <summary>The text between the two given strings.</summary>
        public static string wrap(string before, string after, string text) => before + text + after;
    }

    /// <summary>An ISO 8601 date and time ("2020-01-31T10:00:00Z", with or without offset); None otherwise.</summary>
    public static FSharpOption<DateTime> parseISO8601(string text) =>
        DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime v) && text != null && text.Length >= 10 && text[4] == '-'
            ? FSharpOption<DateTime>.Some(v) : null;
}

public static class DateUtil
{
    public static class DateTime
    {
        /// <summary>Seconds since 1970-01-01 UTC.</summary>
        public static double toUnixTimestamp(System.DateTime time) =>
            (time.ToUniversalTime() - new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
    }
}

public static class AsyncOps
{
    /// <summary>Completes at once.</summary>
    public static FSharpAsync<Unit> unit => ExtraTopLevelOperators.DefaultAsyncBuilder.Return<Unit>(null);

    /// <summary>Never completes (until cancelled).</summary>
    public static FSharpAsync<Unit> never => FSharpAsync.Sleep(System.Threading.Timeout.Infinite);
}

public static class TimerUtil
{
    public interface ITimer
    {
        /// <summary>Milliseconds since the timer was started.</summary>
        long ElapsedTime();
    }

    private sealed class StopwatchTimer : ITimer
    {
        private readonly Stopwatch watch = Stopwatch.StartNew();
        public long ElapsedTime() => watch.ElapsedMilliseconds;
    }

    public static ITimer startTimer() => new StopwatchTimer();
}

public static class TCPUtil
{
    /// <summary>A TCP port free on the loopback address at the time of the call.</summary>
    public static ushort getAvailableTCPPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try { return (ushort)((IPEndPoint)listener.LocalEndpoint).Port; }
        finally { listener.Stop(); }
    }
}
