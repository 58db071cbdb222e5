/*
 * Drives TORSARAService the way its callers do: set options through the setters, call AddWatermark
 * on a file, then read the error code and description. Each test instance writes white images or
 * blank two-page PDFs into its own temporary folder, which Dispose deletes. Outcomes are judged
 * from the rewritten file: images by locating pixels that are no longer white, PDFs by parsing the
 * matrix that places the stamp image in each page's content.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using TORSARA;
using Xunit;

namespace TORSARA.Tests
{
    /// <summary>
    /// Runs TORSARAService as its COM callers do: setters, AddWatermark, then the error code.
    /// </summary>
    public class TORSARAServiceTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "torsara-" + Guid.NewGuid().ToString("N"));

        public TORSARAServiceTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Any dark pixel found later can only come from the watermark, because the image starts
        /// entirely white.
        /// </summary>
        private string WhiteImage(string name, ImageFormat format, int width = 300, int height = 300)
        {
            string path = Path.Combine(dir, name);
            using (Bitmap bmp = new Bitmap(width, height))
            {
                bmp.SetResolution(96, 96);
                using (Graphics g = Graphics.FromImage(bmp))
                    g.Clear(Color.White);
                bmp.Save(path, format);
            }
            return path;
        }

        /// <summary>
        /// Sets black, fully opaque text of size 20. The assertions treat locations 0 to 8 as a
        /// three by three grid read row by row: 0 is top left, 4 is centre and 8 is bottom right.
        /// </summary>
        private static TORSARAService Service(string text, int location, int angle = 0)
        {
            TORSARAService service = new TORSARAService();
            service.SetText(text);
            service.SetSize(20);
            service.SetColor(0x000000);
            service.SetOpacity(100);
            service.SetLocation(location);
            service.SetDirection(angle);
            return service;
        }

        /// <summary>
        /// The bounds of the pixels that are no longer white.
        /// </summary>
        private static Rectangle Ink(string path)
        {
            int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
            using (Bitmap bmp = new Bitmap(path))
            {
                for (int y = 0; y < bmp.Height; y++)
                    for (int x = 0; x < bmp.Width; x++)
                    {
                        Color c = bmp.GetPixel(x, y);
                        // White sums to 765, so the threshold of 600 also counts anti-aliased
                        // edges.
                        if (c.R + c.G + c.B < 600)
                        {
                            left = Math.Min(left, x); right = Math.Max(right, x);
                            top = Math.Min(top, y); bottom = Math.Max(bottom, y);
                        }
                    }
            }
            // The plus one turns inclusive pixel indices into exclusive edges. For example, a lone
            // dark pixel at (5, 7) gives a 1 by 1 box at 5, 7. With no dark pixel the result is
            // Rectangle.Empty.
            return right < 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
        }

        /// <summary>
        /// The brightness cut of 0.5 is stricter than Ink's, so the count follows how much solid
        /// stroke was drawn.
        /// </summary>
        private static int InkCount(string path)
        {
            int count = 0;
            using (Bitmap bmp = new Bitmap(path))
                for (int y = 0; y < bmp.Height; y++)
                    for (int x = 0; x < bmp.Width; x++)
                        if (bmp.GetPixel(x, y).GetBrightness() < 0.5f)
                            count++;
            return count;
        }

        [Fact]
        public void ImageIsRewrittenWithTheTextWhereTheLocationSays()
        {
            string topLeft = WhiteImage("a.png", ImageFormat.Png);
            string bottomRight = WhiteImage("b.png", ImageFormat.Png);

            Assert.True(Service("Mark", 0).AddWatermark(topLeft));
            Assert.True(Service("Mark", 8).AddWatermark(bottomRight));

            Rectangle ink = Ink(topLeft);
            // On the 300-pixel image, the text must start in the left third and end within the top
            // 100 rows.
            Assert.True(ink.Left < 100 && ink.Bottom <= 100, "top left: " + ink);
            ink = Ink(bottomRight);
            Assert.True(ink.Right > 200 && ink.Top >= 200, "bottom right: " + ink);
        }

        [Fact]
        public void JpegFromOutsideIsWatermarked()
        {
            string path = Path.Combine(dir, "sample.jpg");
            // sample.jpg is copied from the working directory because AddWatermark rewrites the
            // file in place.
            File.Copy("sample.jpg", path);

            TORSARAService service = Service("CONFIDENTIAL", 4);
            Assert.True(service.AddWatermark(path));
            Assert.Equal(0, service.GetErrorCode());
            Assert.NotEqual(Rectangle.Empty, Ink(path));
        }

        [Fact]
        public void ImagesKeepTheirFormat()
        {
            string gif = WhiteImage("a.gif", ImageFormat.Gif);
            string bmp = WhiteImage("a.bmp", ImageFormat.Bmp);
            string png = WhiteImage("a.png", ImageFormat.Png);
            foreach (string path in new[] { gif, bmp, png })
                Assert.True(Service("Mark", 4).AddWatermark(path));

            // ImageFormat equality compares the format's Guid.
            using (Image image = Image.FromFile(gif)) Assert.Equal(ImageFormat.Gif, image.RawFormat);
            using (Image image = Image.FromFile(bmp)) Assert.Equal(ImageFormat.Bmp, image.RawFormat);
            using (Image image = Image.FromFile(png)) Assert.Equal(ImageFormat.Png, image.RawFormat);
        }

        [Fact]
        public void FortyFiveDegreesRunsDiagonallyAndNinetyVertically()
        {
            string level = WhiteImage("level.bmp", ImageFormat.Bmp);
            string diagonal = WhiteImage("diagonal.bmp", ImageFormat.Bmp);
            string vertical = WhiteImage("vertical.bmp", ImageFormat.Bmp);
            Assert.True(Service("Watermark", 4).AddWatermark(level));
            Assert.True(Service("Watermark", 4, 45).AddWatermark(diagonal));
            Assert.True(Service("Watermark", 3, 90).AddWatermark(vertical));

            Rectangle flat = Ink(level), slanted = Ink(diagonal), upright = Ink(vertical);
            // Level text is much wider than tall. At 45 degrees each side of the box is under
            // twice the other. At 90 degrees the box is tall and, at location 3, lies within the
            // left 100 pixels.
            Assert.True(flat.Width > 3 * flat.Height, "0: " + flat);
            Assert.True(slanted.Width < 2 * slanted.Height && slanted.Height < 2 * slanted.Width, "45: " + slanted);
            Assert.True(upright.Height > 3 * upright.Width && upright.Right <= 100, "90: " + upright);
        }

        [Fact]
        public void FontStylesChangeTheDrawnText()
        {
            // The array is indexed by the style numbers 1 to 4 given to SetFontStyle, so slot 0
            // stays unused.
            int[] ink = new int[5];
            for (int style = 1; style <= 4; style++)
            {
                string path = WhiteImage("style" + style + ".bmp", ImageFormat.Bmp);
                TORSARAService service = Service("Watermark", 4);
                service.SetFontStyle(style);
                Assert.True(service.AddWatermark(path));
                ink[style] = InkCount(path);
            }
            Assert.True(ink[(int)FontStyle.BOLD] > ink[(int)FontStyle.REGULAR]);
            Assert.True(ink[(int)FontStyle.ALL] > ink[(int)FontStyle.ITALIC]);
            Assert.NotEqual(ink[(int)FontStyle.REGULAR], ink[(int)FontStyle.ITALIC]);
        }

        [Fact]
        public void DateStampLengthensTheText()
        {
            string plain = WhiteImage("plain.bmp", ImageFormat.Bmp, 600, 300);
            string dated = WhiteImage("dated.bmp", ImageFormat.Bmp, 600, 300);
            Assert.True(Service("Mark", 0).AddWatermark(plain));
            TORSARAService service = Service("Mark", 0);
            service.SetDateStamp(true);
            Assert.True(service.AddWatermark(dated));

            // The date must widen the inked box by more than 40 pixels.
            Assert.True(Ink(dated).Width > Ink(plain).Width + 40);
        }

        /// <summary>
        /// Every call writes to the same two.pdf, so each case checks its stamps before the next
        /// call overwrites the file.
        /// </summary>
        private string TwoPagePdf()
        {
            string path = Path.Combine(dir, "two.pdf");
            PdfDocument document = new PdfDocument();
            for (int i = 0; i < 2; i++)
            {
                PdfPage page = document.AddPage();
                page.Width = XUnit.FromPoint(600);
                page.Height = XUnit.FromPoint(900);
            }
            document.Save(path);
            return path;
        }

        /// <summary>
        /// The lower left corner and size of each page's stamp, read from its content streams.
        /// </summary>
        private static double[][] Stamps(string path)
        {
            PdfDocument document = PdfReader.Open(path, PdfDocumentOpenMode.Import);
            return document.Pages.Cast<PdfPage>().Select(page =>
            {
                // A page's decoded content streams are joined so the stamp's operators match
                // wherever they fall.
                string content = string.Concat(page.Contents.Elements.Select(e =>
                    Encoding.ASCII.GetString(((PdfDictionary)((PdfSharp.Pdf.Advanced.PdfReference)e).Value).Stream.UnfilteredValue)));
                // Matches "a 0 0 d e f cm" just before an image is painted by Do. An image fills
                // the unit square, so (e, f) is its lower left corner, measured up from the page
                // bottom, and a and d are its width and height.
                Match m = Regex.Match(content, @"([\d.]+) 0 0 ([\d.]+) ([\d.-]+) ([\d.-]+) cm /I\d+ Do");
                Assert.True(m.Success, content);
                // The values are reordered to x, y, width, height: for example "120 0 0 30 240 435
                // cm /I0 Do" gives {240, 435, 120, 30}.
                return new[] { 3, 4, 1, 2 }.Select(i => double.Parse(m.Groups[i].Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            }).ToArray();
        }

        [Fact]
        public void PdfCarriesTheStampOnEveryPageWhereTheLocationSays()
        {
            string top = TwoPagePdf();
            Assert.True(Service("CONFIDENTIAL", 1).AddWatermark(top));
            foreach (double[] stamp in Stamps(top))
                Assert.True(stamp[1] >= 600 && stamp[0] > 0 && stamp[0] + stamp[2] < 600, string.Join(" ", stamp));

            string bottom = TwoPagePdf();
            Assert.True(Service("CONFIDENTIAL", 7, 45).AddWatermark(bottom));
            double[][] stamps = Stamps(bottom);
            Assert.Equal(2, stamps.Length);
            // On the second page, location 7 keeps the stamp within the bottom 300 points.
            Assert.True(stamps[1][1] + stamps[1][3] <= 300, string.Join(" ", stamps[1]));

            string right = TwoPagePdf();
            Assert.True(Service("CONFIDENTIAL", 2).AddWatermark(right));
            double[] aligned = Stamps(right)[0];
            // For location 2 the right edge must land within 10 points of 600, with 1 point of
            // allowance for rounding.
            Assert.True(aligned[0] + aligned[2] > 590 && aligned[0] + aligned[2] <= 601, string.Join(" ", aligned));

            // Vertical text longer than the page is scaled down to the page's height.
            string centre = TwoPagePdf();
            TORSARAService tall = Service("CONFIDENTIAL", 4, 90);
            tall.SetSize(120);
            Assert.True(tall.AddWatermark(centre));
            double[] upright = Stamps(centre)[0];
            Assert.True(upright[1] >= -1 && upright[1] + upright[3] <= 901, string.Join(" ", upright));
        }

        [Fact]
        public void LicenceCheckStaysInForce()
        {
            TORSARAService service = new TORSARAService();
            // With no setter called, licence initialisation fails with code 1.
            Assert.False(service.InitLicense());
            Assert.Equal(1, service.GetErrorCode());
            Assert.Equal("Initializing add watermark component failed!", service.GetErrorDescription());
        }

        [Fact]
        public void UnreadableFilesAnswerFalseWithCodeTwo()
        {
            string image = Path.Combine(dir, "broken.jpg");
            string pdf = Path.Combine(dir, "broken.pdf");
            // These are text files given image and PDF extensions. AddWatermark returns false
            // instead of throwing.
            File.WriteAllText(image, "not an image");
            File.WriteAllText(pdf, "not a pdf");

            TORSARAService service = Service("Mark", 4);
            Assert.False(service.AddWatermark(image));
            Assert.Equal(2, service.GetErrorCode());
            Assert.Equal("Add watermark failed!", service.GetErrorDescription());
            Assert.False(Service("Mark", 4).AddWatermark(pdf));
        }
    }
}
