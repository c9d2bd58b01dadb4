/*
 * Wraps a plain Image so it draws at its pixel size multiplied by the DPI ratio from the GUI
 * settings, which is read again on each call.
 */
using System.Drawing;

namespace Sumo.Support.DataManipulation
{
    class ImageWrapper : IImageWrapper
    {
        private Image _image;

        public ImageWrapper(Image image)
        {
            _image = image;
        }

        public void DrawImage(Graphics gr, float x, float y)
        {
            gr.DrawImage(_image, x, y, Width, Height);
        }

        /// <summary>
        /// The int cast truncates: a 15 px image at ratio 1.25 gives 18, not 19.
        /// </summary>
        public int Width
        {
            get { return (int)(_image.Width * SumoSettings.GUISettings.DPIHandler.DPIRatio); }
        }

        public int Height
        {
            get { return (int)(_image.Height * SumoSettings.GUISettings.DPIHandler.DPIRatio); }
        }
    }
}
