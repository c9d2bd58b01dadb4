using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;
using Sumo.Support.Logging;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// Collection of images stored as .Net resources and some versions of the images cached
    /// in memory for speed
    /// </summary>
    static class ImageCache
    {            
        /// <summary>
        /// Static fields initialize in textual order, so the Empty fallback declared further down
        /// is still null while these run; a missing stream here yields null rather than the 1x1
        /// bitmap.
        /// </summary>
        public static readonly Image LongLogo = ConditionalBitmap("splash.gif");
        public static readonly Image TabLogo = ConditionalBitmap("logo.png");
        /// <summary>
        /// GetHicon creates an unmanaged icon handle; Icon.FromHandle does not take ownership, so
        /// the handle stays allocated for the life of the process.
        /// </summary>
        public static readonly Icon Icon = Icon.FromHandle(ConditionalBitmap("icon.png").GetHicon());

        public static readonly Image SumoNewProject = ConditionalBitmap("newproject.png");
        public static readonly Image SumoOpen = ConditionalBitmap("openproject.png");
        public static readonly Image ProjectImageMissing = ConditionalBitmap("projectimagemissing.png");
        /// <summary>
        /// Resources typed as byte[] go through the stream overload and keep their original format;
        /// Bitmap resources below pick the metafile overload instead.
        /// </summary>
        public static readonly Image Excel = ImageFromResource(Sumo.Properties.Resources.excel);

        public static readonly Image Start_Cold = ImageFromResource(Sumo.Properties.Resources.start_cold);
        public static readonly Image Start_Hot = ImageFromResource(Sumo.Properties.Resources.start_hot);
        public static readonly Image Reset = ImageFromResource(Sumo.Properties.Resources.reset);
        public static readonly Image Pause = ImageFromResource(Sumo.Properties.Resources.pause);
        public static readonly Image SteadyState = ImageFromResource(Sumo.Properties.Resources.steady);
        public static readonly Image FloppySave = ImageFromResource(Sumo.Properties.Resources.floppysave);
        public static readonly Image FloppyLoad = ImageFromResource(Sumo.Properties.Resources.floppyload);
        public static readonly Image Sum = ImageFromResource(Sumo.Properties.Resources.sum);
        public static readonly Image Ratio = ImageFromResource(Sumo.Properties.Resources.ratio);
        public static readonly Image Script_Empty = ImageFromResource(Sumo.Properties.Resources.scrollicon);
        public static readonly Image Script_Filled = ImageFromResource(Sumo.Properties.Resources.scrollicon_filled);
        public static readonly Image OpenControllers = ImageFromResource(Sumo.Properties.Resources.Continuous_P_controller);

        public static readonly Image OpenStatistics = ImageFromResource(Sumo.Properties.Resources.statistics);
        public static readonly Image Table = ImageFromResource(Sumo.Properties.Resources.tablechart);
        public static readonly Image TimeChart = ImageFromResource(Sumo.Properties.Resources.timechart);
        public static readonly Image BarChart = ImageFromResource(Sumo.Properties.Resources.barchart);
        public static readonly Image PieChart = ImageFromResource(Sumo.Properties.Resources.piechart);
        public static readonly Image Sankey = ImageFromResource(Sumo.Properties.Resources.sankey);
        // the following images have the transparent background (should be loaded as EMF - reason (quality when stretching the image))
        public static readonly Image Mark_DynamicInput = ImageFromResource(Sumo.Properties.Resources.DynamicInputMark);
        public static readonly Image Mark_DynamicInput_disabled = ImageFromResource(Sumo.Properties.Resources.DynamicInputMark_disable);
        public static readonly Image Mark_LocalModel = ImageFromResource(Sumo.Properties.Resources.LocalModelMark);
        public static readonly Image Mark_Manual = ImageFromResource(Sumo.Properties.Resources.ManualMark);
        public static readonly Image Mark_Manipulated = ImageFromResource(Sumo.Properties.Resources.ManipulatedMark);
        public static readonly Image Mark_Manipulated_disabled = ImageFromResource(Sumo.Properties.Resources.ManipulatedMark_disabled);

        public static readonly Image DCImage = ImageFromResource(Sumo.Properties.Resources.decimalcontrolppt);
        public static readonly Image OSetupTable = ImageFromResource(Sumo.Properties.Resources.table2);
        public static readonly Image OSetupDirectory = ImageFromResource(Sumo.Properties.Resources.directory);

        /// <summary>
        /// The cursor is built from an icon handle of the arrowdown resource, and that bitmap
        /// itself is not disposed here.
        /// </summary>
        public static readonly Cursor ArrowDownCursor = new Cursor(Sumo.Properties.Resources.arrowdown.GetHicon());

        public static readonly Image MsgPane = ImageFromResource(Sumo.Properties.Resources.msgpane);
        public static readonly Image MsgPane_NewRed = ImageFromResource(Sumo.Properties.Resources.msgpane_new);
        public static readonly Image MsgPane_NewBlue = ImageFromResource(Sumo.Properties.Resources.msgpane_new_blue);
        public static readonly Image MsgPane_NewYellow = ImageFromResource(Sumo.Properties.Resources.msgpane_new_yellow);
        public static readonly Image MsgPane_NewGreen = ImageFromResource(Sumo.Properties.Resources.msgpane_new_green);
        public static readonly Image ClosePopup = ImageFromResource(Sumo.Properties.Resources.cross1);
        public static readonly Image DoubleArrowUp = ImageFromResource(Sumo.Properties.Resources.doublearrowup);
        public static readonly Image DoubleArrowDown = ImageFromResource(Sumo.Properties.Resources.doublearrowdown);

        static public readonly Image TimeChart_Full = ImageFromResource(Sumo.Properties.Resources.timechart_full);
        static public readonly Image TimeChart_Window = ImageFromResource(Sumo.Properties.Resources.timechart_window);

        public static readonly Image AlignLeft = ImageFromResource(Sumo.Properties.Resources.alignleft);
        public static readonly Image AlignCenter = ImageFromResource(Sumo.Properties.Resources.alignleft);
        public static readonly Image AlignRight = ImageFromResource(Sumo.Properties.Resources.alignleft);
        public static readonly Image SelectFont = ImageFromResource(Sumo.Properties.Resources.font);
        public static readonly Image BoldFont = ImageFromResource(Sumo.Properties.Resources.boldfont);
        public static readonly Image ItalicFont = ImageFromResource(Sumo.Properties.Resources.italicfont);
        public static readonly Image UnderlinedFont = ImageFromResource(Sumo.Properties.Resources.underlinedfont);
        public static readonly Image DBoardWarning = ImageFromResource(Sumo.Properties.Resources.warning);

        public static readonly Image Game_SumoFigure = ImageFromResource(Sumo.Properties.Resources.sumo_icon19_only);
        public static readonly Image Game_Digester = ImageFromResource(Sumo.Properties.Resources.sumoDigester);

        /// <summary>
        /// Empty bitmap used when an Bitmap.... function encounters any error
        /// </summary>
        static readonly Bitmap Empty = new Bitmap(1, 1);

        /// <summary>
        /// Converts an array of bytes to an image
        /// </summary>
        /// <param name="resource">The array of bytes that should be converted</param>
        /// <returns>Resulting image</returns>
        static private Image ImageFromResource(byte[] resource)
        {
            // Any decode failure is logged and rethrown, so a broken byte resource fails the type
            // initializer instead of yielding a placeholder.
            try
            {
                var ms = new System.IO.MemoryStream(resource);
                {
                    // validateImageData is false, which skips the full validation pass; the stream
                    // stays open for the life of the image, which may re-read it.
                    return Image.FromStream(ms, false, false);
                }                
            }
            catch (Exception e)
            {
                SumoLogger.LogException(e);
                throw;
            }
        }
        
        /// <summary>
        /// Redraws the bitmap into an EMF - then it can be stretched in a pleasing visible way
        /// </summary>
        static private Image ImageFromResource(Bitmap resource)
        {
            // The bitmap is replayed into an EMF+ metafile so that later stretching scales the
            // recorded drawing rather than a fixed pixel grid.
            Metafile mf = NewMetafile();
            using (Graphics gr = Graphics.FromImage(mf))
            {
                // The destination rectangle equals the source size, so the metafile frame matches
                // the bitmap's pixel dimensions.
                gr.DrawImage(resource, new Rectangle(0, 0, resource.Width, resource.Height));
            }
            // The metafile has recorded the drawing by now, so the source bitmap is no longer
            // needed; callers must not use the resource object after this call.
            resource.Dispose();
            return mf;
        }

        /// <summary>
        /// Creates a new Metafile object that stores a graphics object
        /// </summary>
        /// <returns>The new metafile object</returns>
        static private Metafile NewMetafile()
        {
            // A null window handle gives a screen device context, which supplies the reference
            // resolution for the metafile.
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                // The device context is released again before the Graphics is disposed.
                IntPtr hdc = g.GetHdc();
                try { return new Metafile(hdc, EmfType.EmfPlusOnly); }
                finally { g.ReleaseHdc(hdc); }
            }

        }

        /// <summary>
        /// Creates a graphical image from the bitmap stored as a Sumo resource
        /// </summary>
        /// <param name="name">Path and filename in the resource structure</param>
        /// <returns>The final bitmap</returns>
        static private Bitmap ConditionalBitmap(string name)
        {
            try
            {
                // Manifest resource names are the default namespace plus folder path joined by
                // dots, so name must be the file name under that folder, for example "logo.png".
                String name_prefix = "Sumo.Resources.Sumo.";
                // GetManifestResourceStream returns null for an unknown name, and the Bitmap
                // constructor then throws, which lands in the catch below.
                return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(name_prefix + name));
            }
            catch (Exception e)
            {                
                // This runs during static initialization, so a missing resource shows a message
                // box at startup rather than stopping the application.
                MessageBox.Show(e.Message + " " + e.StackTrace);
                return Empty;
            }
        }
        
        /// <summary>
        /// Returns a bitmap with the given size given the parameters
        /// </summary>
        /// <param name="identifier">Name of the requested image</param>
        /// <param name="im">An image</param>
        /// <param name="width">Width of the final bitmap</param>
        /// <param name="height">Height of the final bitmap</param>
        /// <returns>The required bitmap</returns>
        public static Bitmap GetBitmap(string identifier, Image im, int width, int height)
        {
            // The cache is keyed first by the Image instance and then by the size string, so the
            // same image at different sizes is kept once per size.
            try
            {
                if (!_imageCache.ContainsKey(im))
                {
                    _imageCache[im] = new Dictionary<string, Bitmap>();
                }
                // Sizes are clamped to at least 2x2, so requests for 0 or negative sizes share the
                // 2x2 entry.
                if (width < 2)
                    width = 2;
                if (height < 2)
                    height = 2;

                // Key example: width 16, height 16 gives "16x16".
                string name = String.Format("{0}x{1}", width, height);
                if (_imageCache[im].ContainsKey(name))
                {
                    // The cached Bitmap instance is returned shared; callers must not dispose it,
                    // because ClearImageCache owns it.
                    return _imageCache[im][name];
                }

                // The canvas is one pixel larger than the drawn area in each direction, for
                // example 17x17 for a 16x16 request, with the extra row and column left
                // transparent.
                Bitmap newb = new Bitmap(width + 1, height + 1);
                Graphics g = Graphics.FromImage(newb);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawImage(im, 0, 0, width, height);
                g.Dispose();
                _imageCache[im][name] = newb;
                return newb;
            }
            catch (Exception e)
            {
                // Format arguments are ordered width, height, identifier, matching placeholders
                // {0}, {1} and {2}.
                SumoLogger.LogError(LogCategory.GUI_OPERATION, "GetBitmap '{2}': {0}x{1}", width, height, identifier);
                SumoLogger.LogException(e);
                // On failure the shared Empty bitmap is returned and not cached, so the next call
                // retries the drawing.
                return Empty;
            }
        }
        
        /// <summary>
        /// Disposes all cached bitmaps, should be called before quitting
        /// </summary>
        public static void ClearImageCache()
        {
            // Only the resized copies are disposed; the source images used as keys stay alive.
            foreach (var k in _imageCache)
                foreach (var v in k.Value)
                    v.Value.Dispose();

            _imageCache.Clear();
        }
        /// <summary>
        /// Cache of bitmaps for Image object
        /// </summary>
        static Dictionary<Image, Dictionary<string, Bitmap>> _imageCache = new Dictionary<Image, Dictionary<string, Bitmap>>();

        /// <summary>
        /// Case-insensitive lookup, so port names differing only in letter case share one image.
        /// </summary>
        public static CaselessDictionary<Image> PortImages = new CaselessDictionary<Image>();

    }
}
