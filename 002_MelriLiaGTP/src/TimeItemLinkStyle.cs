/*
 * Names four ways to link time items, pairing the start or stop ends.
 */
namespace MelriLia.GTP
{
    using System.Windows;

    public enum TimeItemLinkStyle
    {
        StartToStart,
        StartToStop,
        StopToStart,
        StopToStop
    }
}
