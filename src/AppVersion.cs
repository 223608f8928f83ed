// The version shown in the info page and sent to the online players: AppData.Misc.VERSION.
public static class AppVersion
{
    public static string GetCurrentVersion()
    {
        return AppData.Misc.VERSION;
    }
}
