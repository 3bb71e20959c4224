namespace ObsaLia.Utility;

/// <summary>
/// Glyphs of the FontAwesomeSolid font, for x:Static in XAML.
/// </summary>
public static class FontAwesomeSolid
{
    public const string ArrowLeft = "\uf060";
    public const string ArrowRight = "\uf061";
    public const string ArrowsRotate = "\uf021";
    public const string arrowsRotate = ArrowsRotate;
    public const string building = "\uf1ad";
    public const string circleInfo = "\uf05a";
    public const string filter = "\uf0b0";
}
