/*
 * Returns true only when Word's VBE can be reached and reports command bars; any exception gives
 * false.
 */
using Microsoft.Office.Interop.Word;

namespace FormulaMath.Extensions
{
    public static class WordApplicationExtensions
    {
        public static bool IsVbaTrusted(this Application app)
        {
            try
            {
                return app.VBE.CommandBars.Count > 0;
            }
            catch
            {
                return false;
            }
        }
    }
}
