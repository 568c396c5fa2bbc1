using System.Text;

// CRC-32 (IEEE 802.3, as zlib), as a signed int.
public static class CRC32
{
	private static readonly uint[] table = MakeTable();

	private static uint[] MakeTable()
	{
		uint[] t = new uint[256];
		for (uint n = 0; n < 256; n++)
		{
			uint c = n;
			for (int k = 0; k < 8; k++)
			{
				// 0xEDB88320 is the reflected IEEE polynomial; each entry is the CRC of a single
				// byte.
				c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
			}
			t[n] = c;
		}
		return t;
	}

	// of the text's UTF-8 bytes
	public static int Calc(string text)
	{
		// Null text throws from GetBytes.
		return Calc(Encoding.UTF8.GetBytes(text));
	}

	public static int Calc(byte[] bytes)
	{
		uint c = 0xFFFFFFFFu;
		foreach (byte b in bytes)
		{
			c = table[(c ^ b) & 0xFF] ^ (c >> 8);
		}
		// unchecked keeps values of 2^31 and up as negatives instead of throwing in checked
		// builds. E.g. "123456789" gives 0xCBF43926, returned as -873187034.
		return unchecked((int)(c ^ 0xFFFFFFFFu));
	}
}
