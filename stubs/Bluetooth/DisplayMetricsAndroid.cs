// Stand-in for the Android display metrics plugin (DisplayMetricsAndroid): not on an Android
// device, so the density is unknown (0) and callers fall back to Screen.dpi.
public static class DisplayMetricsAndroid
{
    public static int DensityDPI
    {
        get { return 0; }
    }
}
