/*
 * Wraps redraw suspension for a WinForms control around EquationConverter calls on its window
 * handle. Callers pair SuspendDrawing before bulk changes with ResumeDrawing afterwards.
 */
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows.Forms;
using Native;

namespace ExcelAddinHelpers
{
    static class ControlRedrawExtensions
    {
        #region drawing on the screen
        /// <summary>
        /// Suspend <see cref="Control"/> drawing.
        /// </summary>
        /// <param name="control">Source.</param>
        [SecuritySafeCritical]
        public static void SuspendDrawing(this Control control)
        {
            // Reading Handle on a disposed control would throw, so disposed controls are skipped
            // silently.
            if (!control.IsDisposed)
                MathViewInterop.EquationConverter.SuspendRedraw(control.Handle);
        }

        /// <summary>
        /// Resume <see cref="Control"/>  drawing.
        /// </summary>
        /// <param name="control">Source.</param>
        [SecuritySafeCritical]
        public static void ResumeDrawing(this Control control)
        {
            if (!control.IsDisposed)
            {
                MathViewInterop.EquationConverter.ResumeRedraw(control.Handle);
                // Refresh repaints at once whatever changed while drawing was suspended.
                control.Refresh();
            }
        }

        #endregion
    }
}
