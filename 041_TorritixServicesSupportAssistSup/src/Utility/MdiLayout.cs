/*
 * Four layout choices, numbered implicitly from Cascade 0 to ArrangeIcons 3; default(MdiLayout) is
 * Cascade.
 */
namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    public enum MdiLayout
    {
        Cascade,
        TileHorizontal,
        TileVertical,
        ArrangeIcons
    }
}
