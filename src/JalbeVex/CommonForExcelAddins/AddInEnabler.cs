using System;
using System.Linq;
using System.Text;
using JalbeVex.Common.Services.Enums;
using Microsoft.Win32;

namespace JalbeVex.CommonForExcelAddins
{
	/// <summary>
	/// Takes an add-in off Excel's list of disabled items and sets it to load at start-up again.
	/// </summary>
	internal static class AddInEnabler
	{
		public static void EnableAddIn(string addInName, ExcelVersions excelVersion)
		{
			// The enum's number becomes the version part of the path; a value of 16 gives
			// Office\16.0.
			string disabledItemsPath = $"Software\\Microsoft\\Office\\{(int)excelVersion}.0\\Excel\\Resiliency\\DisabledItems";
			using (RegistryKey disabledItems = Registry.CurrentUser.OpenSubKey(disabledItemsPath, writable: true))
			{
				if (disabledItems != null)
				{
					foreach (string valueName in disabledItems.GetValueNames())
					{
						// Only binary values, read as UTF-16 and matched case-insensitively by
						// substring, are deleted.
						if (disabledItems.GetValue(valueName) is byte[] data && Encoding.Unicode.GetString(data).IndexOf(addInName, StringComparison.OrdinalIgnoreCase) >= 0)
							disabledItems.DeleteValue(valueName);
					}
				}
			}
			using (RegistryKey addIns = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\Excel\\Addins", writable: true))
			{
				if (addIns == null)
					return;
				// Substring match too, so several add-in keys can be changed.
				foreach (string name in addIns.GetSubKeyNames().Where(n => n.IndexOf(addInName, StringComparison.OrdinalIgnoreCase) >= 0))
				{
					using (RegistryKey addIn = addIns.OpenSubKey(name, writable: true))
						addIn?.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
				}
			}
		}
	}
}
