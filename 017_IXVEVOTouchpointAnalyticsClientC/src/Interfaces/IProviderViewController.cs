using System.Windows.Controls;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces
{
    /// <summary>
    /// The views a provider shows of its data: ViewCount items, each in a small and an expanded view.
    /// </summary>
    public interface IProviderViewController
    {
        int ViewCount { get; }

        UserControl GetSmallView(int index);

        UserControl GetExpandedView(int index);
    }
}
