using System.Runtime.CompilerServices;

// CertificateWebRequestHelper (internal) is driven by the client's start (021) and by the tests.
[assembly: InternalsVisibleTo("TouchpointAnalyticsClient")]
[assembly: InternalsVisibleTo("017_IXVEVOTouchpointAnalyticsClientC.Tests")]
