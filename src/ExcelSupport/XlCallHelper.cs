/*
 * Asks XLCALL32.DLL's LPenHelper, with code 16398, to fill a buffer structure, then returns a
 * prefix of the text it points to. The full text, column and start position are returned through
 * out parameters. Any failure returns null and leaves the out values at null, 0 and -1.
 */
using System;
using System.Runtime.InteropServices;

namespace ExcelSupport
{
    internal static class XlCallHelper
    {
        private static bool penHelperUnavailable;

        [DllImport("XLCALL32.DLL", EntryPoint = "LPenHelper")]
        private static extern int LPenHelper(int code, ref PenHelperBuffer buffer);

        public static string ReadPenText(out string fullText, out int column, out int start)
        {
            fullText = null;
            column = 0;
            start = -1;
            // Once this flag is set, every call returns null without calling into the DLL.
            if (XlCallHelper.penHelperUnavailable)
                return null;
            try
            {
                XlCallHelper.PenHelperBuffer structure = new XlCallHelper.PenHelperBuffer();
                // A nonzero return from LPenHelper, or a status of 0 at the next check, means
                // there is no text to read.
                if (LPenHelper(16398, ref structure) != 0)
                    return null;
                if (structure.status == 0)
                    return null;
                // The length is the larger of count and start, capped at maxLength; for example,
                // count 5, start 8 and maxLength 255 give 8.
                int length = Math.Min(Math.Max(structure.count, structure.start), structure.maxLength);
                fullText = Marshal.PtrToStringUni(structure.buffer);
                column = structure.column;
                start = structure.start;
                return Marshal.PtrToStringUni(structure.buffer, length);
            }
            catch (AccessViolationException)
            {
                return null;
            }
        }

        /// <summary>
        /// The fields are marshaled in declaration order, so reordering them would change what the
        /// DLL writes where.
        /// </summary>
        private struct PenHelperBuffer
        {
            public int status;
            public int maxLength;
            public IntPtr buffer;
            public int column;
            public int start;
            public int count;
        }
    }
}
