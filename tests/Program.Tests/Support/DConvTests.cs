using System.Drawing;
using System.IO;
using Sumo.Support.Conversion;
using Xunit;

namespace Program.Tests.Support
{
    public class DConvTests
    {
        [Fact]
        public void ProjectColoursRoundTripAsSixHexDigits()
        {
            // Two uppercase hex digits each for R, G and B: 0x12, 0xAB, 0x0F gives "12AB0F".
            Color c = Color.FromArgb(0x12, 0xAB, 0x0F);
            Assert.Equal("12AB0F", DConv.ColorToHex3(c));
            Assert.Equal(c.ToArgb(), DConv.HexToColor("12AB0F").ToArgb());
            Assert.Equal(Color.White.ToArgb(), DConv.HexToColor("FFFFFF").ToArgb());
        }

        [Fact]
        public void HitTestIdsSurviveTheBitmapAndBlackIsNoId()
        {
            // Ids are read back through a bitmap, so they have to survive being stored as pixel
            // colours.
            using (var bmp = new Bitmap(3, 1))
            {
                bmp.SetPixel(0, 0, Color.Black);
                // Black reads back as -1, so id 0 must map to a colour other than black.
                bmp.SetPixel(1, 0, DConv.ColorFromID(0));
                bmp.SetPixel(2, 0, DConv.ColorFromID(70000));
                Assert.Equal(-1, DConv.IDFromColor(bmp.GetPixel(0, 0)));
                Assert.Equal(0, DConv.IDFromColor(bmp.GetPixel(1, 0)));
                Assert.Equal(70000, DConv.IDFromColor(bmp.GetPixel(2, 0)));
            }
        }

        [Fact]
        public void RScriptColoursAndVectorsReadBackWhatIsWritten()
        {
            Color c = Color.FromArgb(255, 128, 0);
            Assert.Equal(c.ToArgb(), DConv.ColFromR(DConv.ColToR(c)).ToArgb());
            // rgb() components run from 0 to 1: 0.5 × 255 = 127.5 comes back as 128.
            Assert.Equal(Color.FromArgb(255, 0, 128).ToArgb(), DConv.ColFromR("rgb(1,0,0.5)").ToArgb());
            // NaN survives the round trip; Assert.Equal on the array counts NaN equal to NaN.
            double[] v = DConv.DVecFromR("c(" + DConv.DoubleToStr(0.1) + "," + DConv.DoubleToStr(double.NaN) + ",-2.5E-07)");
            Assert.Equal(new[] { 0.1, double.NaN, -2.5e-7 }, v);
        }

        [Fact]
        public void Md5IsTheStandardDigestOfTextAndFiles()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", DConv.MD5ofString("abc"));
            string path = Path.GetTempFileName();
            try
            {
                // File.WriteAllText writes UTF-8 without a byte order mark, so the file digest
                // matches the string digest.
                File.WriteAllText(path, "abc");
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", DConv.MD5ofFile(path));
            }
            finally { File.Delete(path); }
        }
    }
}
