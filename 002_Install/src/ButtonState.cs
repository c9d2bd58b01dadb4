namespace Install
{
    /// <summary>
    /// State of the Prev and Next buttons drawn by Form1.DrawControlButtons. Disabled draws the text
    /// grayed, Hidden in the plain colour, both without a clickable area; Unused draws no Prev, and
    /// no Next when Prev is Unused too.
    /// </summary>
    public enum ButtonState
    {
        Enabled,
        Disabled,
        Unused,
        Hidden
    }
}
