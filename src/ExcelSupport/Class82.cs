using System.IO;

namespace ExcelSupport
{
	internal static class Class82
	{
		/// <summary>
		/// Whether the program file is built for 32-bit x86: the machine field of its PE header is 0x14C.
		/// </summary>
		public static bool smethod_1(string exePath)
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
