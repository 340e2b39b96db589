/*
 * Exercises F# helper modules from C#: the Result computation builder, option-returning path, file
 * and GUID helpers, and an observable-to-async adapter. F# represents None as null when seen from
 * C#, so every None case is checked with Assert.Null. C# lambdas go through F to become the
 * FSharpFunc values the builder methods take.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Common.Utilities.FSharp;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Xunit;

public class FSharpHelperTests
{
    /// <summary>
    /// Wraps a C# delegate as an FSharpFunc through a Converter, which is the form F# builder
    /// methods accept.
    /// </summary>
    static FSharpFunc<A, B> F<A, B>(Func<A, B> f) => FSharpFunc<A, B>.FromConverter(new Converter<A, B>(f));

    [Fact]
    public void ResultBuilder_BindRunsRestOnOkAndShortCircuitsOnError()
    {
        var b = new ResultBuilder.Builder();
        var rest = F<int, FSharpResult<int, string>>(x => FSharpResult<int, string>.NewOk(x + 1));
        // Ok(2) is unwrapped and passed to rest, which gives Ok(2 + 1) = Ok(3).
        Assert.Equal(3, b.Bind(FSharpResult<int, string>.NewOk(2), rest).ResultValue);
        // The Error case comes back with its own value "bad" instead of becoming an Ok.
        Assert.Equal("bad", b.Bind(FSharpResult<int, string>.NewError("bad"), rest).ErrorValue);
    }

    [Fact]
    public void ResultBuilder_DelayedBodyRunsInsideTryWith()
    {
        var b = new ResultBuilder.Builder();
        // Delay must not run the body. The throw happens only when TryWith invokes it, which lets
        // the handler turn the exception into Error("boom").
        var body = b.Delay(F<Unit, FSharpResult<int, string>>(_ => throw new InvalidOperationException("boom")));
        var result = b.TryWith(body, F<Exception, FSharpResult<int, string>>(e => FSharpResult<int, string>.NewError(e.Message)));
        Assert.Equal("boom", result.ErrorValue);
    }

    [Fact]
    public void PathUtil_Combine_GivesNoneOnANullSegment()
    {
        Assert.Equal(Path.Combine("a", "b", "c"), PathUtil.Combine("a", "b", "c").Value);
        // A single null segment makes the whole result None rather than an exception.
        Assert.Null(PathUtil.Combine("a", null));
    }

    [Fact]
    public void FileUtil_ReadAllText_GivesTextOrNone()
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "hello");
        Assert.Equal("hello", FileUtil.ReadAllText(path).Value);
        Assert.Null(FileUtil.ReadAllText(path + ".missing"));
    }

    [Fact]
    public void GuidUtil_TryParseToOption()
    {
        var g = Guid.NewGuid();
        Assert.Equal(g, GuidUtil.Guid.TryParseToOption(g.ToString()).Value);
        Assert.Null(GuidUtil.Guid.TryParseToOption("not a guid"));
    }

    [Fact]
    public void AwaitObservable_GivesTheFirstValueOrTheError()
    {
        // ReplaySubject replays both 7 and 8 to the later subscriber, so a result of 7 shows that
        // only the first value is taken.
        var subject = new ReplaySubject<int>();
        subject.OnNext(7);
        subject.OnNext(8);
        // The two null arguments leave RunSynchronously's timeout and cancellation token at their
        // defaults.
        Assert.Equal(7, FSharpAsync.RunSynchronously(AsyncHelper.AwaitObservable(subject), null, null));

        var failing = Observable.Throw<int>(new InvalidOperationException("no value"));
        var ex = Assert.Throws<InvalidOperationException>(() => FSharpAsync.RunSynchronously(AsyncHelper.AwaitObservable(failing), null, null));
        // The observable's error is rethrown with both its type and its message kept.
        Assert.Equal("no value", ex.Message);
    }
}
