using System.Runtime.CompilerServices;

// The classification, query and watch-dog classes are internal; the tests drive them directly.
[assembly: InternalsVisibleTo("023_IXVEVOTouchpointAnalyticsClientH.Tests")]
