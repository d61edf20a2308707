using System;

namespace JalbeVex.Common
{
	public static partial class Utility
	{
		/// <summary>
		/// True on Windows 7 and earlier, where a layered window cannot be the child of another window.
		/// </summary>
		public static bool IsWindows7OrEarlier()
		{
			return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version < new Version(6, 2);
		}
	}
}
