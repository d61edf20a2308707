/*
 * Finds excel.exe for one Office major version through the InstallRoot key under HKLM, and tells
 * from that file's PE header whether Excel is 32-bit. The 32-bit registry view is searched first,
 * and the 64-bit view only when the key is absent from the 32-bit one.
 */
using JalbeVex.Common;
using JalbeVex.Common.Services.Enums;
using System;
using System.IO;
using System.Security.AccessControl;
using System.Threading;
using static JalbeVex.Common.Utility;
using Microsoft.Win32;

namespace ExcelSupport
{
    internal sealed class ExcelPathResolver
    {
        private ExcelVersions excelVersion = ExcelVersions.Unknown;

        public ExcelPathResolver(ExcelVersions version) => this.excelVersion = version;

        public string GetExcelPath()
        {
            // The enum value is used as the major version, so 16 gives the key
            // Software\Microsoft\Office\16.0\Excel\InstallRoot.
            int majorVersion = (int) this.excelVersion;
            object path;
            RegistryKey registryKey32;
            // Once the key exists in a view, a missing Path value or a missing file throws rather
            // than falling back to the other view.
            if ((registryKey32 = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(string.Format("Software\\Microsoft\\Office\\{0}.0\\Excel\\InstallRoot", majorVersion), RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey)) != null)
            {
                path = registryKey32.GetValue("Path");
                if (path != null)
                {
                    path = Path.Combine(path.ToString(), "excel.exe");
                    if (File.Exists(path.ToString()))
                        return path.ToString();
                    throw new Exception("Excel path specified in Registry not found on disk: " + path);
                }

                throw new Exception("InstallRoot key doesn't contain Path sub-key");
            }

            RegistryKey registryKey64;
            if ((registryKey64 = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(string.Format("Software\\Microsoft\\Office\\{0}.0\\Excel\\InstallRoot", majorVersion), RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey)) != null)
            {
                path = registryKey64.GetValue("Path");
                if (path != null)
                {
                    path = Path.Combine(path.ToString(), "excel.exe");
                    if (File.Exists(path.ToString()))
                        return path.ToString();
                    throw new Exception("Excel path specified in Registry not found on disk: " + path);
                }
                throw new Exception("InstallRoot key doesn't contain Path sub-key");
            }

            // Reached only when neither registry view has the key.
            throw new Exception("Excel file path (InstallRoot key) not found");
        }

        /// <summary>
        /// Each read resolves the path again and opens the file, so it throws whatever GetExcelPath
        /// throws.
        /// </summary>
        public bool ExcelIs32bit => ExecutableInfo.IsX86(GetExcelPath());
    }
}
