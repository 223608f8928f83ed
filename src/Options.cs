/*
 * Holds game-wide settings. Hand mode, sound and animation speed are read from and written to
 * BetterPrefs, while table color, chip values, entry money and deck tuning are plain static fields
 * with fixed starting values. Most getters fall back to a default when BetterPrefs.instance is
 * null; audio_Music reads BetterPrefs without that check.
 */
using UnityEngine;

public static class Options
{
    public static HandMode handMode {
        get {
            if (BetterPrefs.instance != null)
            {
                // A missing key reads as false, so the default mode is right-handed.
                return (BetterPrefs.GetBool(AppData.Prefs.LeftHanded, false)) ? HandMode.LeftHanded : HandMode.RightHanded;
            }
            else
                return HandMode.RightHanded;
        }

        set {
            // Only a bool is stored, so any value other than LeftHanded is saved as right-handed.
            BetterPrefs.SetBool(AppData.Prefs.LeftHanded, (value == HandMode.LeftHanded) ? true : false, true);
        }
    }
    public static Color tableColor = ColorDictionary.TABLE_COLOR_GREEN;

    public static int ficheValue_min = 10;
    public static int ficheValue_low = 20;
    public static int ficheValue_mid = 30;
    public static int ficheValue_high = 40;

    public static int playerEnterMoney = 1000;

    

    public static bool audio_soundFX
    {
        get
        {
            // Sound effects default to on, both when the key is missing and when no BetterPrefs
            // instance exists.
            if (BetterPrefs.instance != null)
                return BetterPrefs.GetBool("SoundEffects", true);
            else
                return true;
        }

        set
        {
            BetterPrefs.SetBool("SoundEffects", value, true);
        }
    }

    public static bool audio_Music
    {
        get
        {
            return BetterPrefs.GetBool("SoundMusic", true);
        }

        set
        {
            BetterPrefs.SetBool("SoundMusic", value, true);
        }
    }

    public static float animationSpeedMultiplier
    {
        get
        {
            if(BetterPrefs.instance != null)
            {
                // The stored index maps 0 to half speed, 1 to normal and 2 to 1.5x; any other
                // value, or no instance, falls through to 1.
                switch (BetterPrefs.GetInt(AppData.Prefs.AnimationSpeed, 1))
                {
                    case 0:
                        return 0.5f;
                    case 1:
                        return 1f;
                    case 2:
                        return 1.5f;
                }
            }
            return 1f;
            
        }
    }
    
    public enum DeckStyles
    {
        Napoletane,
        Francesi,
        Piacentine,
        Bergamasche,
        Sarde,
        Siciliane,
        Milanesi,
        Toscane,
        Trevisane,
        Bresciane,
        Romagnole
    }

    public enum HandMode
    {
        RightHanded,
        LeftHanded
    }

    /// <summary>
    /// The fine-tuning flag starts off, and its modifiers are kept per orientation, starting at
    /// scale 1 and offset Vector2.one.
    /// </summary>
    public static bool DeckFineTuning = false;
    public static float DeckFineTuning_scaleModifier_portrait = 1f;
    public static float DeckFineTuning_scaleModifier_landscape = 1f;
    public static Vector2 DeckFineTuning_mainCardOffset_landscape = Vector2.one;
    public static Vector2 DeckFineTuning_mainCardOffset_portrait = Vector2.one;
}
