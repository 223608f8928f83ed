// Stand-in for the Twitter plugin (TwitterCombo, TwitterManager). Nobody is signed in until
// showLoginDialog, which signs in the user named by the environment variable SOCIAL_TEST_USER
// (as id and name), or reports the login failed (cancelled) when it is not set.
// Requests answer through TwitterManager's events with empty results; posts succeed only while
// signed in.
using System;
using System.Collections.Generic;
using System.Text.Json;

public static class TwitterManager
{
    public static Action<string> loginSucceededEvent;
    public static Action<string> loginFailedEvent;
    public static Action<object> requestDidFinishEvent;
    public static Action<string> requestDidFailEvent;
}

public static class TwitterCombo
{
    private static string user;

    public static void init(string consumerKey, string consumerSecret)
    {
    }

    public static bool isLoggedIn()
    {
        return user != null;
    }

    public static void showLoginDialog()
    {
        string name = Environment.GetEnvironmentVariable("SOCIAL_TEST_USER");
        if (string.IsNullOrEmpty(name))
        {
            if (TwitterManager.loginFailedEvent != null)
            {
                TwitterManager.loginFailedEvent("cancelled");
            }
            return;
        }
        user = name;
        if (TwitterManager.loginSucceededEvent != null)
        {
            TwitterManager.loginSucceededEvent(user);
        }
    }

    public static void logout()
    {
        user = null;
    }

    public static void postStatusUpdate(string status)
    {
        postStatusUpdate(status, null);
    }

    public static void postStatusUpdate(string status, string pathToImage)
    {
        if (Answered())
        {
            Console.WriteLine("Twitter status: " + status + (pathToImage != null ? " [" + pathToImage + "]" : string.Empty));
            Finish("{\"id_str\":\"1\",\"text\":" + JsonSerializer.Serialize(status) + "}");
        }
    }

    // verify_credentials answers the signed-in user (no picture); friend lists answer no users.
    public static void performRequest(string methodType, string path, Dictionary<string, string> parameters)
    {
        if (!Answered())
        {
            return;
        }
        if (path.EndsWith("verify_credentials.json"))
        {
            string u = JsonSerializer.Serialize(user);
            Finish("{\"id_str\":" + u + ",\"name\":" + u + ",\"screen_name\":" + u + ",\"profile_image_url\":\"\"}");
        }
        else if (path.Contains("friends/"))
        {
            Finish("{\"users\":[],\"next_cursor\":0}");
        }
        else
        {
            Finish("{}");
        }
    }

    private static bool Answered()
    {
        if (user != null)
        {
            return true;
        }
        if (TwitterManager.requestDidFailEvent != null)
        {
            TwitterManager.requestDidFailEvent("not logged in");
        }
        return false;
    }

    private static void Finish(string json)
    {
        if (TwitterManager.requestDidFinishEvent != null)
        {
            TwitterManager.requestDidFinishEvent(json);
        }
    }
}
