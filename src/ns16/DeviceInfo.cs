using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace ns16
{
	/// <summary>
	/// Identifies this machine for licensing. The id is sent with activation and trial requests,
	/// and the licence server writes it into the licence as its hardware id.
	/// </summary>
	internal static class DeviceInfo
	{
		/// <summary>
		/// A hash of Windows' MachineGuid (HKLM\SOFTWARE\Microsoft\Cryptography), or of the machine
		/// name where that value is missing.
		/// </summary>
		public static string smethod_6()
		{
			string seed = null;
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography"))
				{
					seed = key?.GetValue("MachineGuid") as string;
				}
			}
			catch
			{
			}
			if (string.IsNullOrWhiteSpace(seed))
			{
				seed = Environment.MachineName;
			}
			using (SHA256 sha = SHA256.Create())
			{
				return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(seed)), 0, 16).Replace("-", "");
			}
		}

		/// <summary>True when the licence was issued for this machine.</summary>
		public static bool smethod_9(string licensedHardwareId, out string currentHardwareId)
		{
			currentHardwareId = smethod_6();
			return string.Equals(licensedHardwareId, currentHardwareId, StringComparison.OrdinalIgnoreCase);
		}
	}
}
