/*
 * Stand-in for Syncfusion.Pdf and Syncfusion.Drawing: the document, page, graphics, font and brush
 * members that TripReportGenerator calls. Drawing hands on to PdfSharpCore, so Save writes a real
 * PDF; DrawString breaks its text at newlines and draws one line below the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharpCore.Drawing;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Drawing
{
    public struct Color
    {
        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        private Color(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public static Color FromArgb(int a, int r, int g, int b) => new Color((byte)a, (byte)r, (byte)g, (byte)b);
    }

    public struct PointF
    {
        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }
    }
}

namespace Syncfusion.Pdf
{
    public class PdfDocument
    {
        internal readonly PdfSharpCore.Pdf.PdfDocument Document = new PdfSharpCore.Pdf.PdfDocument();

        public PdfDocument()
        {
            Pages = new PdfPageCollection(this);
        }

        public PdfPageCollection Pages { get; }

        public void Save(Stream stream)
        {
            foreach (var page in Pages.Items)
            {
                page.Graphics.Flush();
            }
            Document.Save(stream, false);
        }

        public void Close(bool completely)
        {
            foreach (var page in Pages.Items)
            {
                page.Graphics.Flush();
            }
            if (completely)
            {
                Document.Dispose();
            }
        }
    }

    public class PdfPageCollection
    {
        private readonly PdfDocument _document;
        internal readonly List<PdfPage> Items = new List<PdfPage>();

        internal PdfPageCollection(PdfDocument document)
        {
            _document = document;
        }

        public int Count => Items.Count;

        public PdfPage this[int index] => Items[index];

        /// <summary>Adds an A4 page.</summary>
        public PdfPage Add()
        {
            var page = _document.Document.AddPage();
            page.Size = PdfSharpCore.PageSize.A4;
            var result = new PdfPage(page);
            Items.Add(result);
            return result;
        }
    }

    public class PdfPage
    {
        internal PdfPage(PdfSharpCore.Pdf.PdfPage page)
        {
            Graphics = new PdfGraphics(page);
        }

        public PdfGraphics Graphics { get; }
    }
}

namespace Syncfusion.Pdf.Graphics
{
    public enum PdfFontFamily
    {
        Helvetica,
        Courier,
        TimesRoman,
        Symbol,
        ZapfDingbats
    }

    public abstract class PdfFont
    {
        protected PdfFont(float size)
        {
            Size = size;
        }

        public float Size { get; }

        internal abstract XFont ToXFont();
    }

    public class PdfStandardFont : PdfFont
    {
        public PdfStandardFont(PdfFontFamily fontFamily, float size) : base(size)
        {
            FontFamily = fontFamily;
        }

        public PdfFontFamily FontFamily { get; }

        /// <summary>
        /// The standard families are drawn with the installed font of their kind that PdfSharpCore
        /// finds: sans serif, monospaced or serif.
        /// </summary>
        internal override XFont ToXFont()
        {
            string family;
            // Unlike Syncfusion, which writes the PDF standard fonts of these families, this stub
            // draws with installed DejaVu fonts, and Symbol and ZapfDingbats fall to the sans
            // serif one, so they get no symbol font of their own.
            switch (FontFamily)
            {
                case PdfFontFamily.Courier:
                    family = "DejaVu Sans Mono";
                    break;
                case PdfFontFamily.TimesRoman:
                    family = "DejaVu Serif";
                    break;
                default:
                    family = "DejaVu Sans";
                    break;
            }
            return new XFont(family, Size, XFontStyle.Regular);
        }
    }

    public abstract class PdfBrush
    {
        internal abstract XBrush ToXBrush();
    }

    public class PdfSolidBrush : PdfBrush
    {
        public PdfSolidBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        internal override XBrush ToXBrush() => new XSolidBrush(XColor.FromArgb(Color.A, Color.R, Color.G, Color.B));
    }

    public class PdfGraphics
    {
        private readonly PdfSharpCore.Pdf.PdfPage _page;
        private XGraphics _graphics;

        internal PdfGraphics(PdfSharpCore.Pdf.PdfPage page)
        {
            _page = page;
        }

        /// <summary>
        /// Draws the text from the point down, one line per newline, each line the font's line
        /// spacing below the one before.
        /// </summary>
        public void DrawString(string s, PdfFont font, PdfBrush brush, PointF point)
        {
            if (_graphics == null)
            {
                _graphics = XGraphics.FromPdfPage(_page);
            }
            var xFont = font.ToXFont();
            var xBrush = brush.ToXBrush();
            var lineHeight = xFont.GetHeight();
            var y = (double)point.Y;
            foreach (var line in (s ?? "").Split('\n'))
            {
                _graphics.DrawString(line.TrimEnd('\r'), xFont, xBrush, new XPoint(point.X, y), XStringFormats.TopLeft);
                y += lineHeight;
            }
        }

        internal void Flush()
        {
            _graphics?.Dispose();
            _graphics = null;
        }
    }
}
