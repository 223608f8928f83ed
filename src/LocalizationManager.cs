/*
 * Loads a static table of translated strings from an XML text asset for one language and serves
 * lookups by id. Every initLocalization overload ends in the (SystemLanguage, TextAsset) one: the
 * single-argument forms pick the device language when it is Italian, Portuguese or English and
 * English otherwise, and the string forms load the asset from Resources first. getString needs a
 * prior load with a non-null asset, since the table is null until then.
 */
using UnityEngine;

using System.Xml;
using System.Collections.Generic;

public class LocalizationManager
{

    private static Dictionary<string, string> localizedData;

    /// <summary>
    /// Gets the system language.
    /// </summary>
    public static SystemLanguage getSystemLanguage()
    {
        SystemLanguage currentSystemLanguage = Application.systemLanguage;
        return currentSystemLanguage;
    }

    /// <summary>
    /// Gets the localized string
    /// </summary>
    public static string getString(string key)
    {
        if (key == string.Empty) return string.Empty;
        if (!localizedData.ContainsKey(key)) BetterLog.Log("key not found: " + key);
        // A missing key yields an empty string, and literal backslash-n sequences in stored text
        // become line breaks.
        return localizedData.ContainsKey(key) ? localizedData[key].Replace("\\n", "\n") : string.Empty;
    }

    private static bool SupportedLanguage(SystemLanguage current)
    {
        return
            (current == SystemLanguage.Italian) ||
            (current == SystemLanguage.Portuguese) ||
            (current == SystemLanguage.English);
    }

    public static void initLocalization(string file)
    {
        if (SupportedLanguage(getSystemLanguage()))
        {
            BetterLog.Log("Carico Lingua");
            initLocalization ( getSystemLanguage () , file );
        } 
        else
        {
            BetterLog.Log("Carico Inglese");
            initLocalization ( SystemLanguage.English , file);
        }
    }
    
    public static void initLocalization(TextAsset file)
    {
        if( SupportedLanguage( getSystemLanguage () ) )
        {
            BetterLog.Log("Carico Lingua");
            initLocalization ( getSystemLanguage () , file );
        } 
        else
        {
            BetterLog.Log("Carico Inglese");
            initLocalization ( SystemLanguage.English , file);
        }
    }

    public static void initLocalization( SystemLanguage lang, string file )
    {
        TextAsset loc = Resources.Load<TextAsset>(file);       
        initLocalization(lang, loc);
    }
    
    public static void initLocalization( SystemLanguage lang, TextAsset doc)
    {
        // A null asset, such as a failed Resources.Load, keeps whatever table was loaded before.
        if (doc == null)
            return;

        localizedData = new Dictionary<string, string>();
        XmlDocument d = new XmlDocument();
        d.XmlResolver = null;
        d.LoadXml(doc.text);
        XmlNodeList l = d.DocumentElement.SelectNodes("/strings/string");

        foreach (XmlNode n in l)
        {
            string key = n.Attributes["id"].Value.ToString();
            // Each string element holds one child per language named by the lowercased enum name,
            // such as italian; a missing child stores an empty string.
            XmlNode valueNode = n.SelectSingleNode(lang.ToString().ToLowerInvariant());
            string val = valueNode != null ? valueNode.InnerText : null;
            if (val == null) val = string.Empty;
            // A repeated id makes Dictionary.Add throw, leaving the table partly filled.
            localizedData.Add(key, val);
        }
    }
}
