using System.IO;

namespace ExcelSupport
{
	internal static class ExecutableInfo
	{
		/// <summary>
		/// Whether the program file is built for 32-bit x86: the machine field of its PE header is 0x14C.
		/// </summary>
		public static bool IsX86(string exePath)
		{
			using (BinaryReader reader = new BinaryReader(File.OpenRead(exePath)))
			{
				reader.BaseStream.Position = 0x3C;
				reader.BaseStream.Position = reader.ReadInt32() + 4;
				return reader.ReadUInt16() == 0x14C;
			}
		}
	}
}
