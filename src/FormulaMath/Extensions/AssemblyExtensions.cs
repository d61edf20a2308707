using System;
using System.IO;
using System.Reflection;

namespace FormulaMath.Extensions
{
	public static class AssemblyExtensions
	{
		/// <summary>
		/// The link time stamp in the assembly's PE header (UTC). Deterministic builds write a hash
		/// there instead (with the high bit set, so after 2038); a stamp of 0 or one later than the
		/// file's last write time is no link time, and the last write time is used.
		/// </summary>
		public static DateTime GetBuildDate(this Assembly assembly)
		{
			string path = assembly.Location;
			// An assembly loaded from bytes has no file to read.
			if (string.IsNullOrEmpty(path))
			{
				return DateTime.UtcNow;
			}
			byte[] header = new byte[4096];
			using (FileStream stream = File.OpenRead(path))
			{
				stream.Read(header, 0, header.Length);
			}
			uint seconds = BitConverter.ToUInt32(header, BitConverter.ToInt32(header, 0x3C) + 8);
			DateTime linkTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds);
			DateTime fileTime = File.GetLastWriteTimeUtc(path);
			return seconds == 0 || linkTime > fileTime ? fileTime : linkTime;
		}
	}
}
