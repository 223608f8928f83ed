// Stand-in for the Facebook Unity SDK: FB, FBResult, its delegates and Facebook.HttpMethod.
// Nobody is signed in until FB.Login, which signs in the user named by the environment variable
// SOCIAL_TEST_USER (as id and name), or answers cancelled when it is not set.
// Graph calls answer empty results; feed and app requests succeed only while signed in.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Facebook
{
    public enum HttpMethod
    {
        GET
    }
}

public delegate void FacebookDelegate(FBResult result);

public delegate void InitDelegate();

public delegate void HideUnityDelegate(bool isGameShown);

public class FBResult
{
    public FBResult(string text, string error)
    {
        Text = text;
        Error = error;
    }

    public string Text { get; private set; }

    public string Error { get; private set; }
}

public static class FB
{
    private const string NotLoggedIn = "The user is not logged in";

    public static bool IsLoggedIn { get; private set; }

    public static string UserId { get; private set; } = string.Empty;

    public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
    {
        if (onInitComplete != null)
        {
            onInitComplete();
        }
    }

    public static void Login(string scope, FacebookDelegate callback)
    {
        string user = Environment.GetEnvironmentVariable("SOCIAL_TEST_USER");
        if (string.IsNullOrEmpty(user))
        {
            Answer(callback, "{\"is_logged_in\":false,\"cancelled\":true}", null);
            return;
        }
        IsLoggedIn = true;
        UserId = user;
        Answer(callback, "{\"is_logged_in\":true,\"user_id\":" + JsonSerializer.Serialize(user) + "}", null);
    }

    public static void Logout()
    {
        IsLoggedIn = false;
        UserId = string.Empty;
    }

    // "/{id}?fields=..." on the signed-in user answers the user's own profile (no picture);
    // any other query (friends ...) answers an empty list.
    public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback)
    {
        if (!IsLoggedIn)
        {
            Answer(callback, string.Empty, NotLoggedIn);
            return;
        }
        string path = query.Split('?')[0].Trim('/');
        if (path == UserId || path == "me")
        {
            string user = JsonSerializer.Serialize(UserId);
            Answer(callback, "{\"id\":" + user + ",\"name\":" + user + ",\"picture\":{\"data\":{\"url\":\"\"}}}", null);
        }
        else
        {
            Answer(callback, "{\"data\":[]}", null);
        }
    }

    public static void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture, string mediaSource, string actionName, string actionLink, string reference, Dictionary<string, string[]> properties, FacebookDelegate callback)
    {
        if (!IsLoggedIn)
        {
            Answer(callback, string.Empty, NotLoggedIn);
            return;
        }
        Console.WriteLine("Facebook feed post: " + link + " " + linkCaption);
        Answer(callback, "{\"post_id\":" + JsonSerializer.Serialize(UserId + "_1") + "}", null);
    }

    public static void AppRequest(string message, string[] to, List<object> filters, string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback)
    {
        if (!IsLoggedIn)
        {
            Answer(callback, string.Empty, NotLoggedIn);
            return;
        }
        Answer(callback, "{\"to\":[]}", null);
    }

    private static void Answer(FacebookDelegate callback, string text, string error)
    {
        if (callback != null)
        {
            callback(new FBResult(text, error));
        }
    }
}
