namespace Install
{
    /// <summary>
    /// State of the Prev and Next buttons drawn by Form1.DrawControlButtons. Disabled draws the text
    /// grayed without a clickable area; Unused and Hidden draw nothing.
    /// </summary>
    public enum ButtonState
    {
        Enabled,
        Disabled,
        Unused,
        Hidden
    }
}
