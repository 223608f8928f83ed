/*
 * Maps the device screen to a virtual height of 1280 units and gives OrientationManager banner
 * heights and the wanted orientation. Width and aspect ratio are computed lazily from Screen and
 * cached until Reset, and banner heights convert dp to pixels using the device density.
 */
using System;
using UnityEngine;
using Daltebex;


/// <summary>
/// Provide helper to scale device resolution to a pre-defined one
/// </summary>
public class ScreenHelper
{
    #region Screen Size
    public enum ScreenOrientation
    {
        Landscape,
        Portrait,
        Unsupported
    }

    private const float DEFAULT_DPI = 160f;

    /// <summary>
    /// Virtual height that the layout is scaled to; ScreenWidth is derived from it.
    /// </summary>
    private static float _ScreenHeight = 1280;

    public static float ScreenHeight
    {
        get { return _ScreenHeight; }
        set { _ScreenHeight = value;
        }
    }

    private static float _ScreenWidth = -1;
    /// <summary>
    /// Cached on first read, so an aspect ratio of 0.5625 gives 1280 * 0.5625 = 720. Assigning
    /// AspectRatio later leaves this cache in place; only Reset clears it.
    /// </summary>
    public static float ScreenWidth
    {
        get {
            if (_ScreenWidth == -1)
            {
                _ScreenWidth = Mathf.Round(ScreenHeight * AspectRatio);
            }
           
       
            return _ScreenWidth;
        }
    }

    private static float _AspectRatio = -1;
    /// <summary>
    /// Read from Screen on first use unless assigned. OrientationManager assigns width over height
    /// in portrait and height over width in landscape.
    /// </summary>
    public static float AspectRatio
    {
        get {
            if (_AspectRatio == -1)
            {
                _AspectRatio = (float)Screen.width / (float)Screen.height;
            }
            return _AspectRatio;
        }
        set { _AspectRatio = value;
        }
    }


    //Gets the actual device DPI
    private static float DPI
    {
        // Uses the Android density reading when it is positive, then Screen.dpi, and falls back to
        // 160 when Screen.dpi reports 0.
        get
        {
            if (DisplayMetricsAndroid.DensityDPI > 0)
            {
                return DisplayMetricsAndroid.DensityDPI;
            }
            return Screen.dpi == 0 ? DEFAULT_DPI : Screen.dpi;
        }
    }

    //Calculates the scale of the device
    private static float Scale
    {
        get { return DPI / DEFAULT_DPI; }
    }


    public static int DpToPixel(float dp)
    {
        // Rounds to the nearest pixel, so 52 dp gives 52 px at 160 dpi and 104 px at 320 dpi.
        return Mathf.FloorToInt(dp * Scale + 0.5f);
    }

    /// <summary>
    /// Screens in the xlarge category get a 92 dp banner and all others get 52 dp, in both
    /// orientations; the result is in pixels.
    /// </summary>
    public static float GetBannerHeight(ScreenOrientation orientation)
    {
        if (orientation == ScreenOrientation.Portrait)
        {
            return OrientationManager.DeviceSize.Equals("xlarge") ? DpToPixel(92) : DpToPixel(52);
        }
        else
        {
            return OrientationManager.DeviceSize.Equals("xlarge") ? DpToPixel(92) : DpToPixel(52);
        }
    }

    /// <summary>
    /// Preference 0 fixes Portrait and preference 1 fixes Landscape. Preference 2, the default, or
    /// any other value follows the screen's shape, and a square screen counts as Landscape.
    /// Unsupported is never returned.
    /// </summary>
    public static ScreenOrientation CurrentOrientation
    {
        get
        {
            if (BetterPrefs.GetInt(AppData.Prefs.Orientation, 2) == 0)
            {
                return ScreenOrientation.Portrait;
            }
            else if (BetterPrefs.GetInt(AppData.Prefs.Orientation, 2) == 1)
            {
                return ScreenOrientation.Landscape;
            }
            else
            {
                return Screen.height > Screen.width ? ScreenOrientation.Portrait : ScreenOrientation.Landscape;
            }
        }
    }
    #endregion

    /// <summary>
    /// Marks both caches as unset, so the next reads recompute them from Screen.
    /// </summary>
    public static void Reset()
    {
        _AspectRatio = -1;
        _ScreenWidth = -1;
    }
}
