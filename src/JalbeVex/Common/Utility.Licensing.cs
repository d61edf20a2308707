using System.IO;
using Microsoft.Win32;

namespace JalbeVex.Common
{
	public static partial class Utility
	{
		/// <summary>The add-in's licence file of earlier versions, read when the registry holds no licence.</summary>
		public static string smethod_21()
		{
			return Path.Combine(GetAppDataFolder(), UpdateHelper.GetRegistryProductName() + " License.xml");
		}

		/// <summary>The JalbeVex Studio licence file of earlier versions.</summary>
		public static string smethod_26()
		{
			return Path.Combine(GetAppDataFolder(), "JalbeVex Studio License.xml");
		}

		/// <summary>The install id the installer writes under HKLM\Software\JalbeVex; null when there is none.</summary>
		public static string smethod_36()
		{
			using (RegistryKey key = RegistryHelper.smethod_0(Registry.LocalMachine, "Software\\JalbeVex", RegistryKeyPermissionCheck.ReadSubTree))
			{
				return key?.GetValue("InstallId") as string;
			}
		}
	}
}
