using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel;

namespace HPGraphicsAnalytics
{
    /// <summary>
    /// One GPU vendor's source of graphics data: the card specifications, settings, a live monitor
    /// sample and the temperatures, each a record per card of that vendor. The Get methods leave out
    /// the cards a collection failed for.
    /// </summary>
    public abstract class GraphicsAnalytics
    {
        protected abstract GraphicsBaseModel[] CollectGraphicsCard();

        protected abstract GraphicsBaseModel[] CollectGraphicsSettings();

        protected abstract GraphicsBaseModel[] CollectGraphicsMonitor();

        protected abstract GraphicsBaseModel[] CollectGraphicsTemperatureData();

        public GraphicsBaseModel[] GetGraphicsCard() => Collected(CollectGraphicsCard());

        public GraphicsBaseModel[] GetGraphicsSettings() => Collected(CollectGraphicsSettings());

        public GraphicsBaseModel[] GetGraphicsMonitor() => Collected(CollectGraphicsMonitor());

        public GraphicsBaseModel[] GetGraphicsTemperatureData() => Collected(CollectGraphicsTemperatureData());

        private static GraphicsBaseModel[] Collected(GraphicsBaseModel[] models) => models?.Where(m => m != null).ToArray() ?? new GraphicsBaseModel[0];
    }
}
