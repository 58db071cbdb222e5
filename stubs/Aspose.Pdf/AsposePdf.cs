// Stand-in for Aspose.Pdf, a paid package that is not served here. It holds only the members that
// TORSARA's PdfWatermarker and License call, and hands the PDF work on to PDFsharp 6.2.4: it opens
// the document, draws each stamp image onto its page and saves the document back.
// License.SetLicense always refuses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Aspose.Pdf
{
    /// <summary>
    /// A PDF document read from a stream.
    /// </summary>
    public sealed class Document
    {
        private readonly PdfDocument pdf;

        public Document(Stream input)
        {
            MemoryStream copy = new MemoryStream();
            input.CopyTo(copy);
            copy.Position = 0;
            pdf = PdfReader.Open(copy, PdfDocumentOpenMode.Modify);
            Pages = new PageCollection(pdf);
        }

        public PageCollection Pages { get; private set; }

        /// <summary>
        /// Replaces the stream's content with the document.
        /// </summary>
        public void Save(Stream output)
        {
            output.Position = 0;
            output.SetLength(0);
            pdf.Save(output, false);
            output.Flush();
        }
    }

    /// <summary>
    /// The pages of a document, numbered from 1.
    /// </summary>
    public sealed class PageCollection : IEnumerable<Page>
    {
        private readonly PdfDocument pdf;

        internal PageCollection(PdfDocument pdf)
        {
            this.pdf = pdf;
        }

        public Page this[int number]
        {
            get { return new Page(pdf.Pages[number - 1]); }
        }

        public IEnumerator<Page> GetEnumerator()
        {
            foreach (PdfPage page in pdf.Pages)
                yield return new Page(page);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The size of a page in points.
    /// </summary>
    public sealed class Rectangle
    {
        internal Rectangle(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; private set; }
        public double Height { get; private set; }
    }

    public sealed class Page
    {
        private readonly PdfPage page;

        internal Page(PdfPage page)
        {
            this.page = page;
        }

        public Rectangle Rect
        {
            get { return new Rectangle(page.Width.Point, page.Height.Point); }
        }

        /// <summary>
        /// Draws the stamp's image with its lower left corner at (XIndent, YIndent), measured from
        /// the page's lower left corner; one image pixel is one point, times Zoom.
        /// </summary>
        public void AddStamp(ImageStamp stamp)
        {
            using (MemoryStream png = stamp.ToPng())
            using (XImage image = XImage.FromStream(png))
            using (XGraphics gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append))
            {
                double width = image.PixelWidth * stamp.Zoom;
                double height = image.PixelHeight * stamp.Zoom;
                gfx.DrawImage(image, stamp.XIndent, page.Height.Point - stamp.YIndent - height, width, height);
            }
        }
    }

    /// <summary>
    /// An image to stamp on a page. The image is read from the start of the stream, so one
    /// stream can feed several stamps.
    /// </summary>
    public sealed class ImageStamp
    {
        private readonly byte[] image;

        public ImageStamp(Stream input)
        {
            input.Position = 0;
            MemoryStream copy = new MemoryStream();
            input.CopyTo(copy);
            image = copy.ToArray();
            Opacity = 1;
            Zoom = 1;
        }

        public double Opacity { get; set; }
        public double XIndent { get; set; }
        public double YIndent { get; set; }
        public double Zoom { get; set; }

        /// <summary>
        /// The image as PNG with Opacity applied to its alpha channel.
        /// </summary>
        internal MemoryStream ToPng()
        {
            using (Bitmap source = new Bitmap(new MemoryStream(image)))
            using (Bitmap faded = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(faded))
                using (ImageAttributes attributes = new ImageAttributes())
                {
                    ColorMatrix matrix = new ColorMatrix();
                    matrix.Matrix33 = (float)Opacity;
                    attributes.SetColorMatrix(matrix);
                    g.DrawImage(source, new System.Drawing.Rectangle(0, 0, source.Width, source.Height),
                        0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
                }
                MemoryStream png = new MemoryStream();
                faded.Save(png, ImageFormat.Png);
                png.Position = 0;
                return png;
            }
        }
    }

    /// <summary>
    /// Aspose's licence. No licence is valid here: SetLicense always refuses.
    /// </summary>
    public sealed class License
    {
        public void SetLicense(Stream licenseStream)
        {
            throw new InvalidOperationException("No Aspose.Pdf licence can be set: this is a stand-in.");
        }
    }
}
