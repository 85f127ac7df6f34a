namespace MelriLia.GTP
{
    /// <summary>TimeStrEnum decides how a point in time should be presented as a string.</summary>
    public enum TimeStrEnum
    {
        // never changet this enum
        Empty, MilliSec, SecBy10, Sec, Min, Hour, TimeOfDay, DayName, Day, DayOneLetter, DayName3, Week, Month, Month3, QuarterWithYear, QuarterWithoutYear, Year2, Year4, YearSpan10, YearSpan20, YearSpan100
    }
}
