namespace YiddishDesktop.Core;

/// <summary>What the hello says about the hour.</summary>
public static class Greeting
{
    /// <summary>Morning until twelve, afternoon until five, evening until ten, and night from
    /// ten to five. Pure, so it is checked without a clock reading in it.</summary>
    public static string For(int hour) =>
        hour < 5 ? "Good night" :
        hour < 12 ? "Good morning" :
        hour < 17 ? "Good afternoon" :
        hour < 22 ? "Good evening" : "Good night";
}
