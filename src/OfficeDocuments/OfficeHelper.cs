/*
 * Helpers for Word tables, Word equations, XPS pages and images. CollectMathInContentControls and
 * AddContentControlsForMath form a pair: the first removes content controls around equations and
 * returns them by tag, and the second wraps each returned equation in a new group control with
 * that tag. The XPS converter renders each page to an image file in the temp folder. The base64
 * methods convert images to and from text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using Application = Microsoft.Office.Interop.Word.Application;

namespace OfficeDocuments
{
    internal static class OfficeHelper
    {
        public static bool IsEmptyRow(Microsoft.Office.Interop.Word.Row row)
        {
            foreach (Microsoft.Office.Interop.Word.Cell cell in row.Cells)
            {
                // Word ends every cell's text with a paragraph mark and a cell-end character, so a
                // cell that holds nothing else is empty. The first non-empty cell ends the check.
                if (cell.Range.Text != "\r\u0007")
                {
                    return false;
                }
            }
            return true;
        }

        public static void AddContentControlsForMath(Microsoft.Office.Interop.Word.Document document, Dictionary<string, Microsoft.Office.Interop.Word.OMath> equations)
        {
            foreach (string key in equations.Keys)
            {
                // The equation is selected because Add is called with a missing range and so wraps
                // the current selection. Tag and Title are both set to the key so that
                // CollectMathInContentControls can pair them again.
                equations[key].Range.Select();
                Microsoft.Office.Interop.Word.ContentControl contentControl = document.ContentControls.Add(Microsoft.Office.Interop.Word.WdContentControlType.wdContentControlGroup, Type.Missing);
                contentControl.Tag = key;
                contentControl.Title = key;
            }
        }

        /// <summary>
        /// The equations that sit in content controls in the range, by the control's tag. The controls are removed
        /// (their contents stay), so that rows can be inserted and equations built up; AddContentControlsForMath puts
        /// them back.
        /// </summary>
        public static Dictionary<string, Microsoft.Office.Interop.Word.OMath> CollectMathInContentControls(Microsoft.Office.Interop.Word.Range range)
        {
            var equations = new Dictionary<string, Microsoft.Office.Interop.Word.OMath>();
            // The controls are copied to a list first, because deleting them while looping over
            // the live collection would change it.
            foreach (Microsoft.Office.Interop.Word.ContentControl contentControl in range.ContentControls.Cast<Microsoft.Office.Interop.Word.ContentControl>().ToList())
            {
                // Controls without an equation are skipped, and a repeated tag keeps only its
                // first equation. Only the first OMath of a control is used, since Word
                // collections start at 1.
                if (contentControl.Range.OMaths.Count == 0 || equations.ContainsKey(contentControl.Tag))
                    continue;
                equations.Add(contentControl.Tag, contentControl.Range.OMaths[1]);
                // Both locks are cleared so that Delete succeeds, and Delete(false) removes only
                // the control, leaving the equation in the document.
                contentControl.LockContentControl = false;
                contentControl.LockContents = false;
                contentControl.Delete(false);
            }
            return equations;
        }

        internal static List<string> ConvertXpsToBitmaps(string xpsPath)
        {
            List<string> bitmapPaths = new List<string>();
            XpsDocument xpsDocument = new XpsDocument(xpsPath, FileAccess.Read);
            try
            {
                FixedDocumentSequence fixedDocumentSequence = xpsDocument.GetFixedDocumentSequence();
                for (int i = 0; i < fixedDocumentSequence.DocumentPaginator.PageCount; i++)
                {
                    System.Windows.Media.Imaging.RenderTargetBitmap renderTargetBitmap = null;
                    using (DocumentPage page = fixedDocumentSequence.DocumentPaginator.GetPage(i))
                    {
                        // At 96 DPI, one device-independent unit equals one pixel, so the bitmap
                        // matches the page size. The page is disposed once it has been drawn.
                        renderTargetBitmap = new System.Windows.Media.Imaging.RenderTargetBitmap((int)page.Size.Width, (int)page.Size.Height, 96, 96, System.Windows.Media.PixelFormats.Default);
                        renderTargetBitmap.Render(page.Visual);
                    }
                    JpegBitmapEncoder jpegBitmapEncoder = new JpegBitmapEncoder()
                    {
                        QualityLevel = 100
                    };
                    jpegBitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
                    // Files are named by page index in the temp folder, and FileMode.Create
                    // overwrites files of the same name from an earlier call.
                    string bitmapPath = Path.Combine(Path.GetTempPath(), "xpstobmp" + i.ToString() + ".bmp");
                    bitmapPaths.Add(bitmapPath);
                    using (FileStream fileStream = new FileStream(bitmapPath, FileMode.Create, FileAccess.Write))
                    {
                        jpegBitmapEncoder.Save(fileStream);
                        fileStream.Close();
                    }
                }
            }
            finally
            {
                // The XPS package is closed even when rendering or writing a page throws.
                if (xpsDocument != null)
                {
                    xpsDocument.Close();
                }
            }

            return bitmapPaths;
        }

        public static Image Base64ToImage(string base64)
        {
            byte[] bytes = Convert.FromBase64String(base64);
            // The stream is left open because GDI+ needs the stream to stay alive for as long as
            // the image is in use.
            return Image.FromStream(new MemoryStream(bytes));
        }

        public static string ImageToBase64(Image image)
        {
            string base64;
            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    image.Save(memoryStream, ImageFormat.Bmp);
                    memoryStream.Position = 0;
                    base64 = Convert.ToBase64String(memoryStream.ToArray());
                }
            }
            catch (Exception)
            {
                // On any exception, the result is this fixed message in place of base64 data, so
                // callers get a string either way.
                base64 = "Error converting image to base64!";
            }
            return base64;
        }
    }
}
