namespace AuxiliaryLibrary.Tools
{
	using System;

	/// <summary>The XXTEA block cipher (corrected block TEA) over 32-bit little-endian words.</summary>
	public static class XXTEA
	{
		private const uint Delta = 0x9E3779B9;

		/// <summary>Encrypts data (padded with zeros to whole words, at least two) with a 16-byte key (shorter keys are zero padded).</summary>
		public static byte[] Encrypt(byte[] Data, byte[] Key)
		{
			if (Data == null || Data.Length == 0)
				return Data;
			uint[] v = ToWords(Data, Math.Max(2, (Data.Length + 3) / 4));
			uint[] k = ToWords(Key, 4);
			int n = v.Length;
			uint z = v[n - 1], y, sum = 0;
			int rounds = 6 + 52 / n;
			while (rounds-- > 0)
			{
				sum += Delta;
				uint e = (sum >> 2) & 3;
				for (int p = 0; p < n; p++)
				{
					y = v[(p + 1) % n];
					z = v[p] += (((z >> 5) ^ (y << 2)) + ((y >> 3) ^ (z << 4))) ^ ((sum ^ y) + (k[(p & 3) ^ e] ^ z));
				}
			}
			return ToBytes(v);
		}

		private static uint[] ToWords(byte[] Data, int Count)
		{
			uint[] words = new uint[Count];
			for (int i = 0; i < Data.Length && i < Count * 4; i++)
				words[i >> 2] |= (uint)Data[i] << ((i & 3) << 3);
			return words;
		}

		private static byte[] ToBytes(uint[] Words)
		{
			byte[] bytes = new byte[Words.Length * 4];
			Buffer.BlockCopy(Words, 0, bytes, 0, bytes.Length);
			return bytes;
		}
	}
}
