/*
 * Loads the ribbon icons from images embedded in the assembly and keeps them for the rest of the
 * process. The enum names each icon, a fixed table maps each name to a file name, and the first
 * read of Images loads one bitmap for every entry in that table. Later reads return the same
 * dictionary and the same bitmaps, so all callers share them.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace FormulaMath.Ribbon
{
    public static class RibbonImageService
    {
        public static Dictionary<ImageTypes, Bitmap> Images
        {
            get
            {
                // The cache is built on the first read only; after that the check is false and the
                // stored dictionary is returned as it is.
                if (_images == null)
                {
                    _images = new Dictionary<ImageTypes, Bitmap>();
                    Assembly thisAssembly = Assembly.GetExecutingAssembly();
                    // Only names listed in the file table get a bitmap, so a new enum value needs
                    // a table entry too, or looking it up in Images throws KeyNotFoundException.
                    foreach (var key in _imageFileNames.Keys)
                    {
                        string resourceFileName = _imageFileNames[key];
                        _images.Add(key, GetImage(thisAssembly, resourceFileName));
                    }
                }
                return _images;
            }
        }

        private static Bitmap GetImage(Assembly assembly, string fileName)
        {
            // The resource name is the namespace prefix plus the file name, so a renamed or moved
            // image breaks this lookup. A missing resource gives a null stream and the Bitmap
            // constructor throws. A bitmap read from a stream needs that stream for its whole life,
            // so the cached icon is a copy that does not.
            using (Stream manifestResourceStream = assembly.GetManifestResourceStream("FormulaMath.Ribbon.Images." + fileName))
            using (Bitmap bitmap = new Bitmap(manifestResourceStream))
            {
                return new Bitmap(bitmap);
            }
        }

        /// <summary>
        /// The number at the end of each name matches the one in its mapped file name.
        /// </summary>
        public enum ImageTypes
        {
            imgWarning_32,
            imgLighthouse_32,
            imgShortcuts_32,
            imgUpdate_32,
            imgEquations_32,
            imgPlot_32,
            imgSymbol_16,
            imgSuperScript_16,
            imgSubScript_16,
            imgCreateDocument_16,
            imgInfo_16,
            imgCertificate_16,
            imgWordExport_16,
            imgCheckUnits_16,
            imgCalcSheet_16,
            imgRefresh_16
        }

        /// <summary>
        /// Each file must be embedded in the Images folder under exactly this name, or loading it
        /// fails on the first read of Images.
        /// </summary>
        private static Dictionary<ImageTypes, string> _imageFileNames = new Dictionary<ImageTypes, string>
        {
            { ImageTypes.imgWarning_32, "warning_32.png" },
            { ImageTypes.imgLighthouse_32, "lighthouse_32.png" },
            { ImageTypes.imgShortcuts_32, "gear_32.png" },
            { ImageTypes.imgUpdate_32, "internet_download_32.png" },
            { ImageTypes.imgEquations_32, "equations_32.png" },
            { ImageTypes.imgPlot_32, "chart_line_2d_32.png" },
            { ImageTypes.imgSymbol_16, "symbols_16.png" },
            { ImageTypes.imgSuperScript_16, "character_superscript_small_16.png" },
            { ImageTypes.imgSubScript_16, "character_subscript_small_16.png" },
            { ImageTypes.imgCreateDocument_16, "document_flat-import_16.png" },
            { ImageTypes.imgInfo_16, "info_16.png" },
            { ImageTypes.imgCertificate_16, "certificate_16.png" },
            { ImageTypes.imgWordExport_16, "export_to_word_16.png" },
            { ImageTypes.imgCheckUnits_16, "function-error_16.png" },
            { ImageTypes.imgCalcSheet_16, "document_spreadsheet-steps_16.png" },
            { ImageTypes.imgRefresh_16, "refresh_16.png" }
        };

        /// <summary>
        /// Stays null until Images is first read.
        /// </summary>
        private static Dictionary<ImageTypes, Bitmap> _images = null;
    }
}
