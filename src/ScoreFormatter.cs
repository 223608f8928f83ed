/// <summary>
/// Lazily builds one cloned invariant number format, since the invariant one is read-only, with '.'
/// grouping and no decimals; formatting 12345 as "N" gives 12.345.
/// </summary>
public static class ScoreFormatter {
    private static System.Globalization.NumberFormatInfo _SCORE_FORMAT = null;
    public static System.Globalization.NumberFormatInfo SCORE_FORMAT {
        get {
            if (_SCORE_FORMAT == null) {
                _SCORE_FORMAT = (System.Globalization.NumberFormatInfo) System.Globalization.CultureInfo.InvariantCulture.NumberFormat.Clone();
                _SCORE_FORMAT.NumberGroupSeparator = ".";
                _SCORE_FORMAT.NumberDecimalDigits = 0;
            }
            return _SCORE_FORMAT;
        }
    }
}
