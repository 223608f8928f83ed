/*
 * Shared static colors for cards, text states and table backgrounds; the in-game settings button
 * copies a table color into Options.tableColor.
 */
using UnityEngine;

/// <summary>
/// Color dictionary.
/// Use to get colors more easily.
/// </summary>
static class ColorDictionary {

    //Colors
    public static Color SHOWN_CARD_PLAY_CARD_COLOR = new Color(0.3f, 1, 1, 1);
    /// <summary>
    /// With alpha omitted, the color is fully opaque (alpha 1).
    /// </summary>
    public static Color DISABLED_CARD = new Color(0.7f, 0.7f, 0.7f);
    public static Color DEFAULT_TEXT = new Color(1f, 1f, 1f);
    public static Color HIGHLIGHT_TEXT = new Color(0.98f, 0.86f, 0f);
    public static Color TEXT_BUSTED = new Color(0.9f, 0f, 0f);
    public static Color TEXT_SETTEEMEZZO = new Color(0f, 0.82f, 0f);

    //Table colors
    public static Color TABLE_COLOR_GREEN = new Color(43 / 255.0f, 169 / 255.0f, 26 / 255.0f);
    /// <summary>
    /// Channels are 0–255 values divided by 255, so 43 / 255 gives about 0.169 red.
    /// </summary>
    public static Color TABLE_COLOR_RED = new Color(204 / 255.0f, 26 / 255.0f, 26 / 255.0f);
    public static Color TABLE_COLOR_BLUE = new Color(66 / 255.0f, 161 / 255.0f, 255 / 255.0f);
    public static Color TABLE_COLOR_PURPLE = new Color(151 / 255.0f, 56 / 255.0f, 161 / 255.0f);

}
