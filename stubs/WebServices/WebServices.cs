// Stand-ins for the game's two web services, which can't be had here. The WWW stand-in hands them their
// requests in-process; no socket is opened.
// - The time service (".../api/current_time.php"): answers this machine's current time, as
//   "yyyy-MM-dd HH:mm:ss", moved by TIME_SERVICE_OFFSET_HOURS when that is set (a server whose clock
//   differs from the phone's).
// - The card deck store (".../cards_<deck>.unity3d"): answers, for each deck it holds, a placeholder asset
//   bundle (the art is absent: Load finds nothing in it); any other file is not found.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    internal static class WebServices
    {
        static readonly string[] StoreDecks = { "napoletane", "francesi", "piacentine", "bergamasche", "sarde", "siciliane", "milanesi", "toscane", "trevisane", "bresciane", "romagnole" };

        // The service's answer to url: the error, or null with the text or asset bundle it sent.
        internal static string Request(string url, out string text, out AssetBundle bundle)
        {
            text = "";
            bundle = null;
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                return "Couldn't resolve host: no network in this stand-in";
            if (uri.AbsolutePath == "/api/current_time.php")
            {
                double offset;
                double.TryParse(Environment.GetEnvironmentVariable("TIME_SERVICE_OFFSET_HOURS"), NumberStyles.Float, CultureInfo.InvariantCulture, out offset);
                text = DateTime.Now.AddHours(offset).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                return null;
            }
            Match deck = Regex.Match(uri.AbsolutePath, @"/cards_(\w+)\.unity3d$");
            if (!deck.Success)
                return "Couldn't resolve host: no network in this stand-in";
            if (Array.IndexOf(StoreDecks, deck.Groups[1].Value) < 0)
                return "404 Not Found";
            bundle = new AssetBundle { name = "cards_" + deck.Groups[1].Value };
            return null;
        }
    }
}
