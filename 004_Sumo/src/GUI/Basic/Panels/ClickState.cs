namespace Sumo.GUI.Basic.Panels
{
    /// <summary>
    /// Enumeration of the different buttons on the mouse that
    /// we care about.
    /// </summary>
    internal enum ClickState
    {
        /// <summary>
        /// Mouse click state of a panel.
        /// </summary>
        None,
        Click,
        Drag,
        LeftButton,
        RightButton
    }
}
