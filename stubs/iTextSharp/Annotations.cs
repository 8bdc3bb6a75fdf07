// Stand-in for the iTextSharp 5 annotation classes and members that the served iTextSharp
// 4.1.6 port (NuGet iTextSharp.LGPLv2.Core) lacks: the markup annotations are PdfAnnotation
// dictionaries of the matching /Subtype, written through the package's own PdfAnnotation; the
// iTextSharp 5 spellings of PdfContentByte's colour calls hand on to the package's methods.
#region Using
using System;
using iTextSharp.text;
using iTextSharp.text.pdf;
#endregion

namespace iTextSharp.text.pdf.annotations
{
    /// <summary>A markup annotation of one /Subtype with the iTextSharp 5 properties the callers set.</summary>
    public class PdfMarkupAnnotation : PdfAnnotation
    {
        public PdfMarkupAnnotation(PdfWriter Writer, PdfName SubType)
            : base(Writer, new Rectangle(0, 0, 0, 0))
        {
            Put(PdfName.Subtype, SubType);
        }

        /// <summary>The annotation's /Rect.</summary>
        public Rectangle Rectangle
        {
            set { Put(PdfName.Rect, new PdfRectangle(value)); }
        }

        /// <summary>The annotation's /Contents (its text).</summary>
        public string Contents
        {
            set { Put(PdfName.Contents, new PdfString(value ?? "", PdfObject.TEXT_UNICODE)); }
        }

        /// <summary>The annotation's /Subj.</summary>
        public string Subject
        {
            set { Put(new PdfName("Subj"), new PdfString(value ?? "", PdfObject.TEXT_UNICODE)); }
        }

        /// <summary>Whether the annotation opens initially (/Open).</summary>
        public bool Open
        {
            set { Put(PdfName.Open, value ? PdfBoolean.Pdftrue : PdfBoolean.Pdffalse); }
        }

        /// <summary>The annotation's modification date (/M).</summary>
        public DateTime DateTime
        {
            set { Put(PdfName.M, new PdfDate(value)); }
        }
    }

    /// <summary>An anchor (pin) annotation, drawn as a circle.</summary>
    public class PdfAnchorAnnotation : PdfMarkupAnnotation
    {
        public PdfAnchorAnnotation(PdfWriter Writer) : base(Writer, PdfName.Circle) { }
    }

    /// <summary>A rectangle (area) annotation.</summary>
    public class PdfRectAnnotation : PdfMarkupAnnotation
    {
        public PdfRectAnnotation(PdfWriter Writer) : base(Writer, PdfName.Square) { }
    }

    /// <summary>A text highlight annotation (/QuadPoints set by the caller).</summary>
    public class PdfHighlightAnnotation : PdfMarkupAnnotation
    {
        public PdfHighlightAnnotation(PdfWriter Writer) : base(Writer, PdfName.Highlight) { }
    }

    /// <summary>A text strike-out annotation (/QuadPoints set by the caller).</summary>
    public class PdfStrikeoutAnnotation : PdfMarkupAnnotation
    {
        public PdfStrikeoutAnnotation(PdfWriter Writer) : base(Writer, PdfName.Strikeout) { }
    }
}

namespace iTextSharp.text.pdf
{
    /// <summary>iTextSharp 5 spellings of PdfContentByte members.</summary>
    public static class PdfContentByteExtensions
    {
        public static void SetRGBColorStroke(this PdfContentByte ContentByte, int Red, int Green, int Blue)
        {
            ContentByte.SetRgbColorStroke(Red, Green, Blue);
        }

        public static void SetRGBColorFill(this PdfContentByte ContentByte, int Red, int Green, int Blue)
        {
            ContentByte.SetRgbColorFill(Red, Green, Blue);
        }
    }
}
