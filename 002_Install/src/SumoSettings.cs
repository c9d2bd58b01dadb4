using System.Drawing;

namespace Install
{
    /// <summary>
    /// The colours the installer shares with the main program's settings.
    /// </summary>
    static class SumoSettings
    {
        public static class CommonColors
        {
            public static readonly Color Col_Back = Color.White;
            public static readonly Color Col_GrayTextbox = Color.Gray;
        }
    }
}
