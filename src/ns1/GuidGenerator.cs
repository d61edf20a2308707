/*
 * Builds deterministic name-based GUIDs: the namespace GUID's bytes and the UTF-8 name are hashed
 * with SHA-1, and the result is stamped with version and variant bits, so the same pair always
 * gives the same GUID.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ns1
{
	/// <summary>Name-based GUIDs (RFC 4122 version 5, SHA-1).</summary>
	internal static class GuidGenerator
	{
		/// <summary>The RFC 4122 URL namespace.</summary>
		public static readonly Guid guid_1 = new Guid("6ba7b811-9dad-11d1-80b4-00c04fd430c8");

		public static Guid smethod_0(Guid namespaceId, string name)
		{
			byte[] namespaceBytes = namespaceId.ToByteArray();
			SwapByteOrder(namespaceBytes);
			byte[] nameBytes = Encoding.UTF8.GetBytes(name);
			byte[] hash;
			using (SHA1 sha1 = SHA1.Create())
			{
				sha1.TransformBlock(namespaceBytes, 0, namespaceBytes.Length, null, 0);
				sha1.TransformFinalBlock(nameBytes, 0, nameBytes.Length);
				hash = sha1.Hash;
			}
			byte[] guidBytes = new byte[16];
			// Only the first 16 of SHA-1's 20 bytes are used.
			Array.Copy(hash, guidBytes, 16);
			// The top nibble of byte 6 becomes 5 for version 5, and the top two bits of byte 8
			// become 10 for the RFC variant; a byte of 0xFF becomes 0x5F and 0xBF respectively.
			guidBytes[6] = (byte)((guidBytes[6] & 0x0F) | 0x50);
			guidBytes[8] = (byte)((guidBytes[8] & 0x3F) | 0x80);
			SwapByteOrder(guidBytes);
			return new Guid(guidBytes);
		}

		/// <summary>Converts between Guid's little-endian first fields and network order.</summary>
		private static void SwapByteOrder(byte[] guid)
		{
			Array.Reverse(guid, 0, 4);
			Array.Reverse(guid, 4, 2);
			Array.Reverse(guid, 6, 2);
		}
	}
}
