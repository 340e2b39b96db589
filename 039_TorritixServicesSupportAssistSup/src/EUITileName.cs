namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// for the tile that UI launch for
    /// </summary>
    public enum EUITileName
    {
        /// <summary>
        /// Tiles a UI launch can target; None means no tile.
        /// </summary>
        CleanFiles,
        TunePerformance,
        OptimizeNetwork,
        RemoveVirus,
        Hardware,
        DriverDownload,
        None
    }

}
