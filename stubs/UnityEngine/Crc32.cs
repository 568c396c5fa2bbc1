// Stand-in for the Unity engine: CRC-32 helper used for PNG chunks and Animator.StringToHash.
namespace UnityEngine
{
	internal static class Crc32
	{
		static readonly uint[] table = MakeTable();

		static uint[] MakeTable()
		{
			uint[] t = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				}
				t[n] = c;
			}
			return t;
		}

		public static uint Compute(byte[] data, int offset, int count)
		{
			uint c = 0xFFFFFFFFu;
			for (int i = offset; i < offset + count; i++)
			{
				c = table[(c ^ data[i]) & 0xFF] ^ (c >> 8);
			}
			return c ^ 0xFFFFFFFFu;
		}
	}
}
