/*
 * Checks the localization manager and the label localizer together. One helper builds a manager
 * from the shipped strings resource for a given system language and language setting. Another adds
 * a label with a localizer, steps one engine frame and returns the label's text. The facts compare
 * that text, or the achievement strings, with the expected translations; each fact resets the
 * engine loop first.
 */
using System;
using UnityEngine;
using Xunit;

public class LocalizationTests
{
    // The scene's "Localization Manager" with the strings file shipped in Resources/.
    private static void LoadStrings(SystemLanguage system, sc_LocalizationManager.LocalizationLanguage language)
    {
        // Set before the manager object is activated, so the manager already sees this language
        // when it starts.
        Application.systemLanguage = system;
        GameObject obj = new GameObject("Localization Manager");
        // The object stays inactive until the file and language are assigned, so the manager's
        // startup runs with both in place.
        obj.SetActive(false);
        sc_LocalizationManager manager = obj.AddComponent<sc_LocalizationManager>();
        manager.localizationFile = Resources.Load<TextAsset>("Localization");
        manager.language = language;
        obj.SetActive(true);
    }

    private static string Localized(string id)
    {
        GameObject obj = new GameObject("Label");
        UILabel label = obj.AddComponent<UILabel>();
        // A sentinel text shows whether the localizer wrote anything: an unknown ID leaves
        // "unset".
        label.text = "unset";
        obj.AddComponent<sc_LabelLocalizer>().stringID = id;
        EngineLoop.Step(0.02f);
        // After one frame the localizer is expected to have removed itself. Unity's overloaded ==
        // treats a destroyed component as null, which is why == is used here.
        Assert.True(obj.GetComponent<sc_LabelLocalizer>() == null);
        return label.text;
    }

    [Fact]
    public void LabelIsLocalizedFromTheShippedFileInTheSystemLanguage()
    {
        EngineLoop.Reset();
        LoadStrings(SystemLanguage.Italian, sc_LocalizationManager.LocalizationLanguage.System);
        Assert.Equal("Milionario", Localized("achievement_OneMillion_title"));
        Assert.Equal("unset", Localized("no_such_id"));

        LoadStrings(SystemLanguage.Portuguese, sc_LocalizationManager.LocalizationLanguage.System);
        Assert.Equal("Milionário", Localized("achievement_OneMillion_title"));

        // A language the game does not support (French, which the stand-in's enum does not name) falls back to English.
        LoadStrings((SystemLanguage)14, sc_LocalizationManager.LocalizationLanguage.System);
        Assert.Equal("Millionaire", Localized("achievement_OneMillion_title"));

        // The manager's own language setting wins over the system language.
        LoadStrings(SystemLanguage.Portuguese, sc_LocalizationManager.LocalizationLanguage.Italian);
        Assert.Equal("Milionario", Localized("achievement_OneMillion_title"));
    }

    [Fact]
    public void EveryAchievementHasATitleAndDescriptionInEachLanguage()
    {
        EngineLoop.Reset();
        // Each of the three languages is loaded in turn, and every value of the achievement enum
        // must give a non-empty title and description.
        foreach (SystemLanguage language in new[] { SystemLanguage.Italian, SystemLanguage.English, SystemLanguage.Portuguese })
        {
            LoadStrings(language, sc_LocalizationManager.LocalizationLanguage.System);
            foreach (AchievementsManager.Achievement a in Enum.GetValues(typeof(AchievementsManager.Achievement)))
            {
                AchievementsManager.GetAchievementDescription(a, out string title, out string description);
                Assert.NotEqual("", title);
                Assert.NotEqual("", description);
            }
        }
        // Portuguese was loaded last, so this description is checked in Portuguese.
        AchievementsManager.GetAchievementDescription(AchievementsManager.Achievement.Draw_5, out string t, out string d);
        Assert.Equal("Faça a mesma pontuação da banca 5 vezes", d);
    }
}
