/*
 * Extends PdfSharp documents with two independent helpers: one copies metadata into the document
 * info, the other appends a single page laid out as a title band above a text area. The layout is
 * computed in points from the page size picked by the current locale's measurement system. An
 * optional image sits in the top-right corner and narrows the title box.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using System;
using System.IO;

namespace De.Lantavo.Server
{
    public static class LantavoPdfExtensions
    {
        /// <summary>
        /// Does nothing, and raises no error, for a null document or a blank title, so metadata is
        /// only written when a title exists.
        /// </summary>
        public static void ApplyDocumentSettings(this PdfDocument document, string author, string title, string subject, string keywords, DateTime creationDate, string creator)
        {
            if (document == null || string.IsNullOrWhiteSpace(title))
            {
                return;
            }

            document.Info.Author = author;
            document.Info.Title = title;
            document.Info.Subject = subject;
            document.Info.Keywords = keywords;
            document.Info.CreationDate = creationDate;
            document.Info.Creator = creator;
        }

        /// <summary>
        /// Adds one page: a 200-point title band with an optional image at its top right and a
        /// separator line, then a text box filling the rest. Unlike ApplyDocumentSettings, a null
        /// document throws here.
        /// </summary>
        public static void CreatePage(this PdfDocument document, string title, string text, byte[] imageData, string fontName, int titleFontSize, int textFontSize, bool addBackground)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            // Create a new page.
            PdfPage page = document.AddPage();
            if (page != null)
            {
                // Set size of the page.
                if (Loc.GetCurrentSystem().IsImperial)
                {
                    // Letter for imperial systems, A4 otherwise; every later coordinate is derived
                    // from this size.
                    page.Size = PdfSharp.PageSize.Letter;
                }
                else
                {
                    page.Size = PdfSharp.PageSize.A4;
                }

                // Get the current size of the page.
                var pageSizeWidth = page.Width;
                var pageSizeHeight = page.Height;

                // Height of the title band in points; the separator is drawn at this y and the
                // text area starts below it.
                var titleMaxHeight = new XUnit(200);

                // Get a new graphics object to draw to that page.
                XGraphics gfx = XGraphics.FromPdfPage(page);

                if (gfx != null)
                {
                    // Create options so hungarian letters will be printed correctly.
                    XPdfFontOptions options = new XPdfFontOptions(PdfFontEncoding.Automatic);

                    // Right edge of the title box; moved left of the image when one is drawn.
                    var titleRight = pageSizeWidth.Point - 40;

                    // Add the image.
                    if (imageData != null && imageData.Length > 0)
                    {
                        XImage imageToAdd = null;
                        MemoryStream memoryStream = null;
                        try
                        {
                            // Read-only stream over the caller's array; in the finally block, the
                            // stream and image are disposed right after drawing, and also if
                            // decoding fails.
                            memoryStream = new MemoryStream(imageData, 0, imageData.Length, false, true);
                            imageToAdd = XImage.FromStream(memoryStream);
                            var imageWidth = imageToAdd.PointWidth;
                            var imageHeight = imageToAdd.PointHeight;

                            // The image sits 30 points from the top and right edges, clamped to
                            // the left edge when wider than the page, and the title box ends 10
                            // points before it. Example on A4, about 595 points wide: a 200-point
                            // image starts at 365, so the title spans 40 to 355, a width of 315
                            // points.
                            var imageLeft = Math.Max(0, pageSizeWidth.Point - imageWidth - 30);
                            gfx.DrawImage(imageToAdd, imageLeft, 30, imageWidth, imageHeight);
                            titleRight = Math.Min(titleRight, imageLeft - 10);
                        }
                        finally
                        {
                            memoryStream?.Dispose();
                            imageToAdd?.Dispose();
                        }
                    }

                    // Print the title.
                    XFont titleFont = new XFont(fontName, titleFontSize, XFontStyleEx.Regular, options);
                    XTextFormatter titleModeTxtFormatter = new XTextFormatter(gfx);

                    // The title box starts at (40, 30) and is 160 points tall; its width is
                    // clamped to zero when a wide image pushes titleRight left of 40.
                    titleModeTxtFormatter.DrawString(title, titleFont, XBrushes.Black,
                        new XRect(40, 30, Math.Max(0, titleRight - 40), titleMaxHeight.Point - 40), XStringFormats.TopLeft);

                    // Separation line.
                    gfx.DrawLine(XPens.Black, 0, titleMaxHeight.Point, pageSizeWidth.Point, titleMaxHeight.Point);

                    // Gray box from 10 points below the separator to 30 points above the bottom
                    // edge, 40 points in from each side.
                    if (addBackground)
                    {
                        // Add a background to the text area.
                        XRect backGround = new XRect(40, titleMaxHeight.Point + 10, pageSizeWidth.Point - 80, pageSizeHeight.Point - titleMaxHeight.Point - 40);
                        gfx.DrawRectangle(XBrushes.LightGray, backGround);
                    }

                    // Draw the text.
                    XFont textFont = new XFont(fontName, textFontSize, XFontStyleEx.Regular, options);
                    // Inset 10 points more than the background at the left, top and right, with
                    // the same bottom; on A4 this gives 495 by 592 points.
                    XRect textBackGroundRectangle = new XRect(50, titleMaxHeight.Point + 20, pageSizeWidth.Point - 100, pageSizeHeight.Point - titleMaxHeight.Point - 50);

                    // The title's formatter is reused for the body text.
                    titleModeTxtFormatter.DrawString(text, textFont, XBrushes.Black,
                        textBackGroundRectangle, XStringFormats.TopLeft);

                }
                else
                {
                    LantavoTracer.TraceError("Could not create a XGraphixs object to draw to the pdf page.");
                }
            }
            else
            {
                LantavoTracer.TraceError("Could not create a page for the pdf document.");
            }
        }
    }
}
