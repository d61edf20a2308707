/*
 * Reads an enhanced metafile from the clipboard through user32 and gdi32, and waits for another
 * window to give up the clipboard before opening it for a chosen window. GetClipboardMetafile
 * opens, reads and closes the clipboard within one call. WaitForClipboardRelease can leave the
 * clipboard open for the caller, and SetTextWithRetries closes it before writing text through
 * Windows Forms. WaitForClipboard chooses which Excel window handle to pass, using the host from
 * the service locator.
 */
using System;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using FormulaEvaluation;
using JalbeVex.Common.Services;
using Native;

namespace ExcelSupport
{
    internal sealed class ClipboardHelper
    {
        [DllImport("user32.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        public static extern bool OpenClipboard(IntPtr windowHandle);

        [DllImport("user32.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        public static extern bool EmptyClipboard();

        [DllImport("user32.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        public static extern bool CloseClipboard();

        [DllImport("user32.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        public static extern IntPtr GetClipboardData(int format);

        [DllImport("user32.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        public static extern short IsClipboardFormatAvailable(int format);

        [DllImport("gdi32.dll", EntryPoint = "CopyEnhMetaFileW", ExactSpelling = true, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        public static extern IntPtr CopyEnhMetaFile(IntPtr metafileHandle, IntPtr fileName);

        public static Metafile GetClipboardMetafile(IntPtr windowHandle)
        {
            // Each failed open is retried after 10 ms. The loop breaks once index reaches 20, so
            // there are at most 21 failed attempts and about 200 ms of sleeping.
            for (int index = 0; !OpenClipboard(windowHandle); ++index)
            {
                if (index >= 20)
                    break;
                Thread.Sleep(10);
            }
            // The code goes on only if this further call to OpenClipboard succeeds; otherwise it
            // returns null at the end.
            if (OpenClipboard(windowHandle))
            {
                // Format 14 is checked before it is read, so a clipboard without that format gives
                // null instead of a copy of a null handle.
                if (IsClipboardFormatAvailable(14) != 0)
                {
                    // The clipboard keeps owning its handle; the metafile owns and deletes a copy.
                    Metafile metafile = new Metafile(CopyEnhMetaFile(GetClipboardData(14), IntPtr.Zero), true);
                    // The clipboard is closed only after the copy has been made, because the
                    // metafile owns the copy and not the clipboard's handle.
                    CloseClipboard();
                    return metafile;
                }

                CloseClipboard();
                return null;
            }

            return null;
        }
    }

    internal static class ClipboardAccess
    {
        /// <summary>
        /// Polls the window that holds the clipboard until none does or timeoutMs has passed. The
        /// first pass asks for the clipboard to be closed, and each later pass sleeps 10 ms. On
        /// success it asks to open the clipboard for windowHandle and leaves it for the caller to
        /// close; with timeoutMs 0 it returns true only if the clipboard was already free.
        /// </summary>
        public static bool WaitForClipboardRelease(int timeoutMs, IntPtr windowHandle)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // The holder is read before the loop, so a free clipboard skips waiting entirely.
            IntPtr openClipboardWindow = ClipboardOwnerMethods.GetOpenClipboardWindow();
            int pass = 0;
            while (true)
            {
                if (openClipboardWindow == IntPtr.Zero || stopwatch.ElapsedMilliseconds >= timeoutMs)
                {
                    break;
                }

                if (pass == 0)
                {
                    try
                    {
                        ClipboardOwnerMethods.CloseClipboard();
                    }
                    catch
                    {
                    }
                }
                else
                    Thread.Sleep(10);
                ++pass;
                openClipboardWindow = ClipboardOwnerMethods.GetOpenClipboardWindow();
            }
            stopwatch.Stop();
            if (openClipboardWindow == IntPtr.Zero)
            {
                ClipboardOwnerMethods.OpenClipboard(windowHandle);
                return true;
            }
            return false;
        }

        /// <summary>
        /// WaitForClipboardRelease for Excel's window: the workbook window in Excel 2013 and later, the application window before.
        /// </summary>
        public static bool WaitForClipboard(int timeoutMs, bool isNewExcelVersion)
        {
            IExcelHost host = ServiceLocator.GetHost();
            return WaitForClipboardRelease(timeoutMs, isNewExcelVersion ? host.GetActiveWindowHandle() : host.GetMainWindowHandle());
        }

        public static void SetTextWithRetries(string text)
        {
            // Closing first releases a clipboard that this process may still hold, for example
            // after WaitForClipboardRelease. SetDataObject then tries up to 5 times, 50 ms apart,
            // and false means the text is not kept after the application exits.
            NativeWindowMethods.CloseClipboard();
            System.Windows.Forms.Clipboard.SetDataObject(text, false, 5, 50);
        }
    }
}
