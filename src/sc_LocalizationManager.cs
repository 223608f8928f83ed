/*
 * Loads the localization table in Awake, ahead of components that read strings in Start, using
 * either a language forced in the Inspector or the device language.
 */
using UnityEngine;

public class sc_LocalizationManager : MonoBehaviour
{
    public enum LocalizationLanguage
    {
        System,
        Italian,
        English,
    }

    public TextAsset localizationFile;
    public LocalizationLanguage language;

    void Awake()
    {
        // System defers to LocalizationManager, which falls back to English for unsupported device
        // languages; the explicit choices map to the matching SystemLanguage, and any other value
        // to English.
        if (language != LocalizationLanguage.System)
        {
            SystemLanguage systemLanguage = SystemLanguage.English;
            switch (language)
            {
                case LocalizationLanguage.Italian:
                    systemLanguage = SystemLanguage.Italian;
                    break;
                case LocalizationLanguage.English:
                    systemLanguage = SystemLanguage.English;
                    break;
                default:
                    systemLanguage = SystemLanguage.English;
                    break;
            }
            LocalizationManager.initLocalization(systemLanguage, localizationFile);
        }
        else
        {
            LocalizationManager.initLocalization(localizationFile);
        }
    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
