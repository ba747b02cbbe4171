/*
 * Builds PDFs in memory from a C1FlexGrid or a bitmap, each preceded by bold header paragraphs,
 * and joins PDF streams into one file. Both builders pass a body callback to CreatePdf, which
 * opens a Letter page with 36-point margins, writes the headers, runs the callback, closes the
 * document and rewinds the stream. The returned MemoryStreams stay open at position 0, so they can
 * go straight into MergeFiles, which rewinds each source itself and copies every page in list
 * order.
 */
using System;
using System.Collections.Generic;
using Bitmap = System.Drawing.Bitmap;
using System.IO;
using C1.Win.C1FlexGrid;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace peldaBex
{
    /// <summary>
    /// A heading line printed above a grid or image PDF.
    /// </summary>
    public class PdfHeader
    {
        /// <summary>
        /// A null Text is printed as an empty paragraph.
        /// </summary>
        public string Text { get; set; }
    }

    /// <summary>
    /// Makes PDFs of grids and images, and merges PDFs into one file.
    /// </summary>
    public class PdfCreator
    {
        /// <summary>
        /// The headers, then the grid's visible cells as a table (row 0 is the grid's header row).
        /// </summary>
        public MemoryStream createFlexGridPdfStream(C1FlexGrid flex_, List<PdfHeader> headers_)
        {
            return CreatePdf(headers_, doc =>
            {
                List<int> cols = new List<int>();
                for (int c = 0; c < flex_.Cols.Count; c++)
                    if (flex_.Cols[c].Visible)
                        cols.Add(c);
                // With no visible column the body is left empty and the PDF holds only the
                // headers.
                if (cols.Count == 0)
                    return;
                // HeaderRows 1 repeats the first row of cells at the top of every page the table
                // spans.
                PdfPTable table = new PdfPTable(cols.Count) { WidthPercentage = 100, HeaderRows = flex_.Rows.Count > 0 ? 1 : 0 };
                Font font = FontFactory.GetFont(FontFactory.HELVETICA, 8);
                for (int r = 0; r < flex_.Rows.Count; r++)
                {
                    if (!flex_.Rows[r].Visible)
                        continue;
                    // The table starts a new row after cols.Count cells, so each visible grid row
                    // fills exactly one table row with its displayed text.
                    foreach (int c in cols)
                        table.AddCell(new Phrase(flex_.GetDataDisplay(r, c), font));
                }
                doc.Add(table);
            });
        }

        /// <summary>
        /// The headers, then the image scaled to fit the page width.
        /// </summary>
        public MemoryStream createImagePdfStream(Bitmap image_, List<PdfHeader> headers_)
        {
            return CreatePdf(headers_, doc =>
            {
                byte[] png;
                using (MemoryStream ms = new MemoryStream())
                {
                    image_.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    png = ms.ToArray();
                }
                iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(png);
                // Fits the image inside the margins while keeping its aspect ratio: Letter is
                // 612×792 points, so with 36-point margins the box is 540×720.
                img.ScaleToFit(doc.PageSize.Width - doc.LeftMargin - doc.RightMargin, doc.PageSize.Height - doc.TopMargin - doc.BottomMargin);
                doc.Add(img);
            });
        }

        /// <summary>
        /// Writes the pages of all the PDF streams, in order, into the file.
        /// </summary>
        public void MergeFiles(string destinationFile_, List<Stream> sourceFiles_)
        {
            using (FileStream fs = new FileStream(destinationFile_, FileMode.Create, FileAccess.Write))
            {
                Document doc = new Document();
                PdfCopy copy = new PdfCopy(doc, fs);
                doc.Open();
                foreach (Stream source in sourceFiles_)
                {
                    // A stream that was read or written before may sit at its end, and PdfReader
                    // reads from the current position.
                    source.Position = 0;
                    PdfReader reader = new PdfReader(source);
                    // PDF page numbers start at 1.
                    for (int page = 1; page <= reader.NumberOfPages; page++)
                        copy.AddPage(copy.GetImportedPage(reader, page));
                    // Releases the reader's data held by the copy once its pages are written.
                    copy.FreeReader(reader);
                }
                doc.Close();
            }
        }

        private static MemoryStream CreatePdf(List<PdfHeader> headers_, Action<Document> body_)
        {
            MemoryStream ms = new MemoryStream();
            Document doc = new Document(PageSize.Letter, 36, 36, 36, 36);
            PdfWriter writer = PdfWriter.GetInstance(doc, ms);
            // Keeps ms open when doc.Close closes the writer, so the caller can still read it.
            writer.CloseStream = false;
            doc.Open();
            if (headers_ != null)
            {
                foreach (PdfHeader header in headers_)
                    doc.Add(new Paragraph(header.Text ?? string.Empty, FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 12)));
            }
            body_(doc);
            doc.Close();
            // Rewinds so the caller reads the PDF from its first byte.
            ms.Position = 0;
            return ms;
        }
    }
}
