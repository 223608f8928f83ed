// Stand-in for the Google+ plugin (GooglePlus, GooglePlusEventManager). Nobody is signed in until
// Login, which signs in the user named by the environment variable SOCIAL_TEST_USER (as id and
// name, no picture), or reports the login failed (cancelled) when it is not set.
using System;

public static class GooglePlusEventManager
{
    public static Action<string, string, string> OnLoginSucceded;
    public static Action<string> OnLoginFailed;
    public static Action OnLogout;
}

public static class GooglePlus
{
    private static string user;

    public static bool IsLoggedIn
    {
        get { return user != null; }
    }

    public static void Init()
    {
    }

    public static void Login()
    {
        string name = Environment.GetEnvironmentVariable("SOCIAL_TEST_USER");
        if (string.IsNullOrEmpty(name))
        {
            if (GooglePlusEventManager.OnLoginFailed != null)
            {
                GooglePlusEventManager.OnLoginFailed("cancelled");
            }
            return;
        }
        user = name;
        if (GooglePlusEventManager.OnLoginSucceded != null)
        {
            GooglePlusEventManager.OnLoginSucceded(user, user, string.Empty);
        }
    }

    public static void Logout()
    {
        user = null;
        if (GooglePlusEventManager.OnLogout != null)
        {
            GooglePlusEventManager.OnLogout();
        }
    }

    // The plugin opens its share dialog and reports nothing back; shown on the console when
    // signed in.
    public static void Share(string text, string link)
    {
        if (user != null)
        {
            Console.WriteLine("Google+ share: " + text + " " + link);
        }
    }
}
