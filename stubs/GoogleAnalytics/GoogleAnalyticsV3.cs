// Stand-in for the Google Analytics plugin (GoogleAnalyticsV3): nothing is sent; events,
// screens and social hits are written to the console.
using System;

public class GoogleAnalyticsV3
{
    public static GoogleAnalyticsV3 instance = new GoogleAnalyticsV3();

    public void LogEvent(string category, string action, string label, long value)
    {
        Console.WriteLine("Analytics event: " + category + " / " + action + " / " + label + " / " + value);
    }

    public void LogScreen(string screen)
    {
        Console.WriteLine("Analytics screen: " + screen);
    }

    public void LogSocial(string network, string action, string target)
    {
        Console.WriteLine("Analytics social: " + network + " / " + action + " / " + target);
    }
}
