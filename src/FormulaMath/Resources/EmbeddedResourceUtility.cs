/*
 * Reads three resources embedded in this assembly as whole strings: two default template XML files
 * and a script. Each property opens the resource again on every read, reads it to the end and
 * disposes the reader and the stream, so nothing is cached between reads.
 */
using System.IO;
using System.Reflection;

namespace FormulaMath.Resources
{
    public static class EmbeddedResourceUtility
    {
        public static string DefaultTemplates_Templates_ColumnOffsets_xml
        {
            get
            {
                // Resource names are the namespace plus the folder path joined with dots.
                // GetManifestResourceStream returns null for a name that matches no resource, and
                // the StreamReader constructor then throws ArgumentNullException.
                const string ResourceName = "FormulaMath.Resources.DefaultTemplates.Templates-ColumnOffsets.xml";
                using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName))
                using (var streamReader = new StreamReader(resourceStream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        public static string DefaultTemplates_Templates_Tables_xml
        {
            get
            {
                const string ResourceName = "FormulaMath.Resources.DefaultTemplates.Templates-Tables.xml";
                using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName))
                using (var streamReader = new StreamReader(resourceStream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        public static string MathJax_JS
        {
            get
            {
                // Like the templates, the script is read in full again on each access.
                const string ResourceName = "FormulaMath.Resources.MathJax.js";
                using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName))
                using (var streamReader = new StreamReader(resourceStream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }
    }
}
