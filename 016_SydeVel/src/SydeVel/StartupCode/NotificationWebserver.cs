using Microsoft.FSharp.Control;

namespace SydeVel.StartupCode
{
    static class NotificationWebserver
    {
        /// <summary>
        /// Static readonly fields start when the type initializer runs, so touching any member of
        /// this class, even InitializationState, starts both mailboxes. Start runs the agent right away. The null
        /// argument is the F# None for the optional cancellation token, so neither agent has its
        /// own token to stop it. This one handles the page-content messages.
        /// </summary>
        internal static readonly FSharpMailboxProcessor<global::NotificationWebserver.NotificationWebserver.NotificationWebServerHtmlMsgs> HtmlMailbox = FSharpMailboxProcessor<global::NotificationWebserver.NotificationWebserver.NotificationWebServerHtmlMsgs>.Start(new global::NotificationWebserver.NotificationWebserver.MailboxStartFunction(), null);
        /// <summary>
        /// Second mailbox, for connection-details messages. It starts in the same type initializer
        /// as HtmlMailbox, so the two never exist apart. A failure in either start surfaces as a
        /// TypeInitializationException on first use of the class.
        /// </summary>
        internal static readonly FSharpMailboxProcessor<global::NotificationWebserver.NotificationWebserver.NotificationWebServerMsgs> ConnectionMailbox = FSharpMailboxProcessor<global::NotificationWebserver.NotificationWebserver.NotificationWebServerMsgs>.Start(new global::NotificationWebserver.NotificationWebserver.LifetimeMailboxStartFunction(), null);
        internal static int InitializationState = 0;
    }
}
