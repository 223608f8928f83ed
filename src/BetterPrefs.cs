using System;
using System.Globalization;
using UnityEngine;

// Typed preferences over PlayerPrefs. Reads and writes go straight to PlayerPrefs; the optional
// save flag writes them to disk at once. instance is the scene's BetterPrefs component, set in
// Awake; callers treat a null instance as "prefs not available yet" and use their defaults.
// A bool is kept as the int 1 or 0, a DateTime as its round-trip ("o") string.
public class BetterPrefs : MonoBehaviour
{
    public static BetterPrefs instance;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public void SaveAllToDisk()
    {
        PlayerPrefs.Save();
    }

    private static void Saved(bool save)
    {
        if (save)
            PlayerPrefs.Save();
    }

    public static int GetInt(string key, int defaultValue)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static void SetInt(string key, int value, bool save = false)
    {
        PlayerPrefs.SetInt(key, value);
        Saved(save);
    }

    public static float GetFloat(string key, float defaultValue)
    {
        return PlayerPrefs.GetFloat(key, defaultValue);
    }

    public static void SetFloat(string key, float value, bool save = false)
    {
        PlayerPrefs.SetFloat(key, value);
        Saved(save);
    }

    public static string GetString(string key, string defaultValue)
    {
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public static void SetString(string key, string value, bool save = false)
    {
        PlayerPrefs.SetString(key, value);
        Saved(save);
    }

    public static bool GetBool(string key, bool defaultValue = false)
    {
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
    }

    public static void SetBool(string key, bool value, bool save = false)
    {
        SetInt(key, value ? 1 : 0, save);
    }

    public static void ToggleBool(string key, bool save = false)
    {
        SetBool(key, !GetBool(key), save);
    }

    public static DateTime GetDateTime(string key, DateTime defaultValue)
    {
        DateTime value;
        if (DateTime.TryParse(PlayerPrefs.GetString(key, string.Empty), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value))
            return value;
        return defaultValue;
    }

    public static void SetDateTime(string key, DateTime value, bool save = false)
    {
        SetString(key, value.ToString("o", CultureInfo.InvariantCulture), save);
    }
}
