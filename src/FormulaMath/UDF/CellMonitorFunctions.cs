using ExcelDna.Integration;
using ExcelAddinHelpers;

namespace FormulaMath.UDF
{
    /// <summary>
    /// This reports changes in monitored cells from a hidden worksheet function.
    /// </summary>
    public static class CellMonitorFunctions
    {
        #region ***** CELL MONITORING FUNCTIONS *****

        /// <summary>
        /// While set, monitored cells do not raise change notifications.
        /// </summary>
        public static bool BusySettingRangesToMonitorForChanges;

        /// <summary>
        /// A delegate to store any function to be called when a cell has changed.
        /// </summary>
        public delegate void RangeValueChangedEventHandler(string rangeAddress, object value);

        /// <summary>
        ///  Called with the address and value of a monitored cell when that cell is recalculated.
        /// </summary>
        public static RangeValueChangedEventHandler RangeValueChangedEvent;

        /// <summary>
        /// Excel UDF that is hidden from the user and reports the value of the referenced cell
        /// to <see cref="RangeValueChangedEvent"/> when the cell is recalculated.
        /// </summary>
        /// <remarks>The notification is queued as a macro so that it runs after the calculation.</remarks>
        /// <param name="val">the reference to the cell that should be monitored</param>
        /// <param name="rangeAddress">the address of the cell that should be monitored for changes</param>
        /// <param name="id">the ID of the formula stored in the wrapping UDF that uses this function.</param>
        /// <returns>always 0</returns>
        [ExcelFunction(Name = "FD.Internal.MonitorIfCellChanged", Description = "TODO", IsHidden = true, Category = "General", IsMacroType = true)]
        public static object MonitorIfCellChanged([ExcelArgument(AllowReference = true)] object val, object rangeAddress, string id)
        {
            // Every path returns 0. Notifications are skipped while ranges are being set or when
            // no handler is attached.
            if (!BusySettingRangesToMonitorForChanges)
            {
                if (RangeValueChangedEvent != null)
                {
                    // A non-reference argument, such as a plain value, gives no address, so
                    // nothing can be reported.
                    ExcelReference excelReference = val as ExcelReference;
                    if (excelReference == null)
                        return 0;
                    string rangeAdd = SheetReferenceFormatter.ToQualifiedAddress(excelReference);
                    object valInCell;
                    // Reading a cell value through xlCoerce needs the function to be macro-type.
                    // If the coerce fails, the change is dropped without a notification.
                    var ret = XlCall.TryExcel(XlCall.xlCoerce, out valInCell, excelReference);
                    if (ret == XlCall.XlReturn.XlReturnSuccess)
                    {
                        var fAction = new ExcelAction(() =>
                        {
                            RangeValueChangedEvent(rangeAdd, valInCell);
                        });

                        // The handler runs later as a macro outside the calculation. If the
                        // handler field has been cleared by then, this call throws.
                        ExcelAsyncUtil.QueueAsMacro(fAction);
                    }
                    return 0;
                }
            }
            return 0;
        }

        #endregion
    }

}
