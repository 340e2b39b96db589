/*
 * Defines F# function objects in C# for two jobs: message builders that take an F# async reply
 * channel and wrap it in a mailbox message case, and two parallel six-link curried chains for a
 * formatter taking string, string, string, string, int, string and returning a string. The
 * builders have the shape of the argument that MailboxProcessor.PostAndReply and PostAndAsyncReply
 * accept. In each chain, a link holds the partly applied function from the link before it. Its
 * Invoke applies one argument and wraps the result in the next link, so arguments must be applied
 * one at a time, in type order. The only state is the captured function in each link's field.
 */
using System;
using System.Diagnostics;
using System.Net;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;

namespace NotificationWebserver
{
    public static partial class NotificationWebserver
    {
        /// <summary>
        /// Message builder for a reply-style post. The mailbox supplies the reply channel, and the
        /// handler answers with the address and port pair. The ushort keeps the port within 0 to
        /// 65535. GetWSInformationRequestAlt builds the same message.
        /// </summary>
        [Serializable]
        internal sealed class GetWSInformationRequest : FSharpFunc<FSharpAsyncReplyChannel<Tuple<IPAddress, ushort>>, NotificationWebServerMsgs>
        {
            /// <summary>
            /// The constructor stores nothing, so the same instance yields a fresh message for
            /// every channel it is given.
            /// </summary>
            internal GetWSInformationRequest()
            {
            }

            public override NotificationWebServerMsgs Invoke(FSharpAsyncReplyChannel<Tuple<IPAddress, ushort>> replyChannel)
            {
                // The channel is passed through unchanged; a caller blocked in PostAndReply keeps
                // waiting until whatever handles GetWSInformation calls Reply on it.
                return NotificationWebServerMsgs.NewGetWSInformation(replyChannel);
            }
        }
        /// <summary>
        /// Sixth and last link of the CurriedFormat1 chain, taking the final string argument.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFormat6 : FSharpFunc<string, string>
        {
            /// <summary>
            /// Hides the captured function from the debugger's variable views; it does not affect
            /// runtime behaviour.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo6;

            internal CurriedFormat6(FSharpFunc<string, string> clo6)
            {
                // Holds the formatter already applied to the first five arguments, set once by
                // CurriedFormat5.Invoke.
                this.clo6 = clo6;
            }

            public override string Invoke(string arg60)
            {
                // The only Invoke in the chain that returns text rather than another link; how a
                // null arg60 is handled depends entirely on clo6.
                return this.clo6.Invoke(arg60);
            }
        }
        /// <summary>
        /// Fifth link, taking the int argument that sits between the four leading strings and the
        /// trailing one.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFormat5 : FSharpFunc<int, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<string, string>> clo5;

            internal CurriedFormat5(FSharpFunc<int, FSharpFunc<string, string>> clo5)
            {
                this.clo5 = clo5;
            }

            public override FSharpFunc<string, string> Invoke(int arg50)
            {
                // The int is applied here to the captured function, before any wrapping, so
                // anything clo5 throws for that value surfaces at this call and not at the final
                // one.
                FSharpFunc<string, string> applied = this.clo5.Invoke(arg50);
                // A new CurriedFormat6 is allocated per call, so one CurriedFormat5 can be invoked
                // with several ints and each result stays independent.
                return new CurriedFormat6(applied);
            }
        }
        /// <summary>
        /// Fourth link, taking the last of the four leading strings.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFormat4 : FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>> clo4;

            internal CurriedFormat4(FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>> clo4)
            {
                this.clo4 = clo4;
            }

            public override FSharpFunc<int, FSharpFunc<string, string>> Invoke(string arg40)
            {
                // clo4 is read and never reassigned, so invoking this link again with another
                // string reuses the same captured prefix.
                FSharpFunc<int, FSharpFunc<string, string>> applied = this.clo4.Invoke(arg40);
                return new CurriedFormat5(applied);
            }
        }
        /// <summary>
        /// Third link, taking the third leading string.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFormat3 : FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>> clo3;

            internal CurriedFormat3(FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>> clo3)
            {
                this.clo3 = clo3;
            }

            public override FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>> Invoke(string arg30)
            {
                // Applying the third argument leaves a function still waiting on a string, an int
                // and a string, which CurriedFormat4 carries forward.
                FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>> applied = this.clo3.Invoke(arg30);
                return new CurriedFormat4(applied);
            }
        }
        /// <summary>
        /// Second link, taking the second leading string; CurriedFormat1.Invoke creates it.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFormat2 : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>> clo2;

            internal CurriedFormat2(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>> clo2)
            {
                this.clo2 = clo2;
            }

            public override FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>> Invoke(string arg20)
            {
                // Same apply-then-wrap step as the other links; a CurriedFormat2 kept after
                // partial application can be shared as a prefix with the first two strings fixed.
                FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>> applied = this.clo2.Invoke(arg20);
                return new CurriedFormat3(applied);
            }
        }
        /// <summary>
        /// Outer link of a curried six-argument formatter whose parameters, in order, are string,
        /// string, string, string, int, string, and which yields a string. Each Invoke applies one
        /// argument and wraps the partial result in the next link, so the call order must match the
        /// type order. For f "a" "b" "c" "d" 5 "e", the chain is CurriedFormat1, CurriedFormat2,
        /// CurriedFormat3, CurriedFormat4, CurriedFormat5, CurriedFormat6, and then the final
        /// string. Only the last link yields text; the earlier ones never format anything
        /// themselves.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFormat1 : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>>>
        {
            /// <summary>
            /// Holds the full six-argument formatter, before any argument is applied.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>>> clo1;

            internal CurriedFormat1(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>>> clo1)
            {
                this.clo1 = clo1;
            }

            public override FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>> Invoke(string arg10)
            {
                FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>> applied = this.clo1.Invoke(arg10);
                // For f "a" "b" "c" "d" 5 "e", this call and the four links after it allocate five
                // wrapper objects (CurriedFormat2 through CurriedFormat6) before the text is
                // produced.
                return new CurriedFormat2(applied);
            }
        }
        /// <summary>
        /// Builder for the HTML mailbox's message type rather than NotificationWebServerMsgs, so it
        /// must be posted to the mailbox whose union includes GetSecurityGuid; the reply carries a
        /// Guid.
        /// </summary>
        [Serializable]
        internal sealed class GetSecurityGuidRequest : FSharpFunc<FSharpAsyncReplyChannel<Guid>, NotificationWebServerHtmlMsgs>
        {
            /// <summary>
            /// Stores nothing, like the other request builders, so one instance can serve any
            /// number of posts.
            /// </summary>
            internal GetSecurityGuidRequest()
            {
            }

            public override NotificationWebServerHtmlMsgs Invoke(FSharpAsyncReplyChannel<Guid> replyChannel)
            {
                // Wraps the Guid reply channel unchanged; the poster receives whatever Guid the
                // handler passes to Reply.
                return NotificationWebServerHtmlMsgs.NewGetSecurityGuid(replyChannel);
            }
        }
        /// <summary>
        /// Same builder as GetWSInformationRequest; both wrap the reply channel in GetWSInformation.
        /// </summary>
        [Serializable]
        internal sealed class GetWSInformationRequestAlt : FSharpFunc<FSharpAsyncReplyChannel<Tuple<IPAddress, ushort>>, NotificationWebServerMsgs>
        {
            /// <summary>
            /// No state, so this builder and GetWSInformationRequest produce equal-shaped messages
            /// for the same channel.
            /// </summary>
            internal GetWSInformationRequestAlt()
            {
            }

            public override NotificationWebServerMsgs Invoke(FSharpAsyncReplyChannel<Tuple<IPAddress, ushort>> replyChannel)
            {
                // Builds the same union case as GetWSInformationRequest.Invoke, so the receiving
                // handler cannot tell which builder produced the message.
                return NotificationWebServerMsgs.NewGetWSInformation(replyChannel);
            }
        }
        /// <summary>
        /// Last link of the CurriedFormatAlt1 chain; it mirrors CurriedFormat6 but is a distinct
        /// type.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFormatAlt6 : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo6;

            internal CurriedFormatAlt6(FSharpFunc<string, string> clo6)
            {
                // Receives the function applied to the first five arguments from
                // CurriedFormatAlt5.Invoke.
                this.clo6 = clo6;
            }

            /// <summary>
            /// Final link of the CurriedFormatAlt1 chain; forwards the last string and returns the finished text.
            /// </summary>
            public override string Invoke(string arg60)
            {
                return this.clo6.Invoke(arg60);
            }
        }
        /// <summary>
        /// Fifth link of the Alt chain, taking the int argument.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFormatAlt5 : FSharpFunc<int, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<string, string>> clo5;

            internal CurriedFormatAlt5(FSharpFunc<int, FSharpFunc<string, string>> clo5)
            {
                this.clo5 = clo5;
            }

            public override FSharpFunc<string, string> Invoke(int arg50)
            {
                // The int is applied immediately; only the function left over is wrapped for the
                // last string.
                FSharpFunc<string, string> applied = this.clo5.Invoke(arg50);
                // Hands off to CurriedFormatAlt6, keeping the Alt chain separate from the
                // CurriedFormat classes at every step.
                return new CurriedFormatAlt6(applied);
            }
        }
        /// <summary>
        /// Fourth link of the Alt chain, taking the last leading string.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFormatAlt4 : FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>> clo4;

            internal CurriedFormatAlt4(FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>> clo4)
            {
                this.clo4 = clo4;
            }

            public override FSharpFunc<int, FSharpFunc<string, string>> Invoke(string arg40)
            {
                // Applies the fourth string and leaves a function over the int and the final
                // string.
                FSharpFunc<int, FSharpFunc<string, string>> applied = this.clo4.Invoke(arg40);
                return new CurriedFormatAlt5(applied);
            }
        }
        /// <summary>
        /// Third link of the Alt chain, taking the third leading string.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFormatAlt3 : FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>> clo3;

            internal CurriedFormatAlt3(FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>> clo3)
            {
                this.clo3 = clo3;
            }

            public override FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>> Invoke(string arg30)
            {
                // Repeated calls each create a new CurriedFormatAlt4, because this link only reads
                // clo3 and never changes it.
                FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>> applied = this.clo3.Invoke(arg30);
                return new CurriedFormatAlt4(applied);
            }
        }
        /// <summary>
        /// Second link of the Alt chain, taking the second leading string.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFormatAlt2 : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>> clo2;

            internal CurriedFormatAlt2(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>> clo2)
            {
                this.clo2 = clo2;
            }

            public override FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>> Invoke(string arg20)
            {
                // Applies the second string to the formatter, which is still waiting on two
                // strings, an int and a string.
                FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>> applied = this.clo2.Invoke(arg20);
                return new CurriedFormatAlt3(applied);
            }
        }
        /// <summary>
        /// Same curried shape as CurriedFormat1 (string, string, string, string, int, string to string), built
        /// on the CurriedFormatAlt links so this chain stays separate from the CurriedFormat1 chain.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFormatAlt1 : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>>> clo1;

            /// <summary>
            /// Takes the unapplied six-argument formatter; every later Alt link derives from this
            /// one value.
            /// </summary>
            internal CurriedFormatAlt1(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>>> clo1)
            {
                this.clo1 = clo1;
            }

            public override FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>> Invoke(string arg10)
            {
                FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>> applied = this.clo1.Invoke(arg10);
                // Starts the same five-allocation walk as CurriedFormat1, ending in
                // CurriedFormatAlt6 with the finished string.
                return new CurriedFormatAlt2(applied);
            }
        }
    }
}
