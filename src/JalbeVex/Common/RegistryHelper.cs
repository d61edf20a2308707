/*
 * Opens registry sub-keys under a given root, giving null or creating the key when it is absent.
 */
using Microsoft.Win32;

namespace JalbeVex.Common
{
	public static class RegistryHelper
	{
		/// <summary>Opens an existing sub-key; null when it does not exist.</summary>
		public static RegistryKey smethod_0(RegistryKey root, string path, RegistryKeyPermissionCheck permissionCheck)
		{
			return root.OpenSubKey(path, permissionCheck);
		}

		public static RegistryKey OpenOrCreateSubKey(RegistryKey root, string path, RegistryKeyPermissionCheck permissionCheck)
		{
			// Opening comes first, so an existing key is reused; CreateSubKey runs only when
			// OpenSubKey returns null.
			return root.OpenSubKey(path, permissionCheck) ?? root.CreateSubKey(path, permissionCheck);
		}
	}
}
