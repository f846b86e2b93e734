using System;
using System.Text;

namespace Ixlevik.RpFramework
{
	/// <summary>
	/// Hex text of byte arrays, the form used on the wire when base64 is turned off
	/// (trace tag DISABLE_BASE64): two upper-case digits a byte, no separators.
	/// </summary>
	public static class RpfConvert
	{
		public static string ByteArrayToString(byte[] bytes)
		{
			StringBuilder text = new StringBuilder(bytes.Length * 2);
			foreach (byte b in bytes)
				text.Append(b.ToString("X2"));
			return text.ToString();
		}

		/// <summary>
		/// Either case is read; surrounding white space is ignored.
		/// </summary>
		public static byte[] StringToByteArray(string hex)
		{
			hex = hex.Trim();
			if (hex.Length % 2 != 0)
				throw new FormatException("Hex text must have two digits a byte.");
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
			return bytes;
		}
	}
}
