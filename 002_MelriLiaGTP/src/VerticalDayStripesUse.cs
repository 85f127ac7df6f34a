/*
 * Chooses whether vertical day stripes are placed in the foreground, the background, or not at
 * all.
 */
namespace MelriLia.GTP
{
    public enum VerticalDayStripesUse
    {
        foreground, background, none
    }
}
