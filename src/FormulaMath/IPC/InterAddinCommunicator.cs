/*
 * Exposes two Excel-DNA command entry points, registered with Excel, that report this add-in's
 * name and the build date of the currently executing assembly.
 */
using JalbeVex.Common;

namespace FormulaMath.IPC
{
    using System;
    using System.Reflection;
    using Excel = Microsoft.Office.Interop.Excel;
    using Extensions;
    using ExcelDna.Integration;

    public static class InterAddinCommunicator
    {
        [ExcelCommand]
        public static string GetName() => UpdateHelper.GetAddinName();

        /// <summary>
        /// The date is read from the executing assembly on every call, not cached.
        /// </summary>
        [ExcelCommand]
        public static DateTime GetBuildDate() =>
            AssemblyExtensions.GetBuildDate(Assembly.GetExecutingAssembly());
    }
}
