// net48 has no DateOnly/TimeOnly; this holds the members the library calls, on a DateTime.
namespace System;

public readonly record struct DateOnly(DateTime Date)
{
    public static DateOnly ParseExact(string s, string format) =>
        new(DateTime.ParseExact(s, format, Globalization.CultureInfo.InvariantCulture).Date);

    public DateTime ToDateTime(TimeOnly time) => Date + time.Time;
}

public readonly record struct TimeOnly(TimeSpan Time)
{
    public static readonly TimeOnly MinValue = new(TimeSpan.Zero);
}
