namespace AuxiliaryLibrary.Tools
{
	using System;
	using System.IO;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Security.Cryptography;

	/// <summary>
	/// Reads and writes one file that holds a serialized object, encrypted with AES-256 (CBC,
	/// PKCS7) under the library's fixed key. The file is the random IV followed by the cipher text.
	/// </summary>
	public class IO : IDisposable
	{
		private static readonly byte[] Key =
		{
			0x3A, 0x91, 0x5C, 0xE2, 0x07, 0xB4, 0x6F, 0x18, 0xD3, 0x42, 0x8E, 0x25, 0xF9, 0x60, 0x1B, 0xC7,
			0x54, 0x0D, 0xA8, 0x73, 0xEE, 0x39, 0x86, 0x2F, 0xB1, 0x4A, 0xD6, 0x13, 0x7C, 0xE5, 0x98, 0x21
		};

		private readonly bool CreateFolder;

		/// <summary>A file whose folder is created when it is missing.</summary>
		public IO(string FileName) : this(FileName, true)
		{
		}

		/// <summary>A file; CreateFolder says whether a missing folder is created or makes the file not valid.</summary>
		public IO(string FileName, bool CreateFolder)
		{
			this.FileName = FileName;
			this.CreateFolder = CreateFolder;
		}

		public string FileName { get; private set; }

		/// <summary>True when the file can be written: it has a name and its folder exists.</summary>
		public bool Valid
		{
			get
			{
				try
				{
					if (string.IsNullOrEmpty(FileName))
						return false;
					string folder = Path.GetDirectoryName(Path.GetFullPath(FileName));
					if (!Directory.Exists(folder) && CreateFolder)
						Directory.CreateDirectory(folder);
					return Directory.Exists(folder);
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		public void EncryptAndSerialize<T>(T Obj)
		{
			if (!Valid)
				throw new IOException("Cannot write " + FileName);
			using (Aes aes = Aes.Create())
			{
				aes.Key = Key;
				aes.GenerateIV();
				using (MemoryStream buffer = new MemoryStream())
				{
					buffer.Write(aes.IV, 0, aes.IV.Length);
					using (CryptoStream crypto = new CryptoStream(buffer, aes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						new BinaryFormatter().Serialize(crypto, Obj);
						crypto.FlushFinalBlock();
						File.WriteAllBytes(FileName, buffer.ToArray());
					}
				}
			}
		}

		public T DecryptAndDeserialize<T>()
		{
			using (FileStream file = File.OpenRead(FileName))
			using (Aes aes = Aes.Create())
			{
				byte[] iv = new byte[aes.BlockSize / 8];
				if (file.Read(iv, 0, iv.Length) != iv.Length)
					throw new IOException(FileName + " is not a valid file");
				aes.Key = Key;
				aes.IV = iv;
				using (CryptoStream crypto = new CryptoStream(file, aes.CreateDecryptor(), CryptoStreamMode.Read))
					return (T)new BinaryFormatter().Deserialize(crypto);
			}
		}

		public void Dispose()
		{
		}
	}
}
