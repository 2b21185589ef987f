public static class TextManager
{
    // true: the end texts leave out the swearing
    public static bool LanguageFilter;

    public static string GrabbingText
    {
        get { return "Press " + KeyBindings.KickGrandsonKey.ToString() + " to grab"; }
    }

    public static string KickingText
    {
        get { return "Press " + KeyBindings.KickGrandsonKey.ToString() + " to kick"; }
    }
}
