namespace MelriLia.GTP
{
    /// <summary>TimeResolution determines the smalles interval for which a time should be regocnised as the same point in time.</summary>
    public enum TimeResolution
    {
        // never changet this enum
        secondsBy10000, secondsBy1000, secondsBy100, secondsBy10, seconds, seconds10, minutes, minutes10, hours, hours3, hours6, days, weeks, months, quarters, years, years10, years20, years100, years1000
    }
}
