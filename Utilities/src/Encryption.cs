using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utilities
{
	public class CryptoSample
	{
	}

	public class Encryption
	{
		/// <summary>
		/// Encrypt a string.
		/// </summary>
		public static string Encrypt ( string inputString )
		{
			return EncryptDecrypt(inputString, true);
		}

		/// <summary>
		/// Decrypt a string.
		/// </summary>
		public static string Decrypt ( string inputString )
		{
			return EncryptDecrypt(inputString, false);
		}

		private static string EncryptDecrypt(string inputString, bool encrypt)
		{
			// turn the string into a byte array
			MemoryStream fin      = new MemoryStream(Encoding.ASCII.GetBytes(inputString));
			MemoryStream fout     = new MemoryStream();

			FromBase64Transform frombase = new FromBase64Transform();
			ToBase64Transform   tobase   = new ToBase64Transform();

			// initialize read variables
			byte[] data         = new byte[100];
			const int lenght    = 100;
			long datacount      = fin.Length;
			long bytestransfered= 0;

			// Create DES Crypto Service Provider
			DES desc = new DESCryptoServiceProvider();

			// Create crypto stream set to write
			CryptoStream encStream = null;
			// Writes pass through the outer stream first. Encrypt runs DES, then Base64, so the
			// output is printable ASCII. Decrypt decodes Base64, then runs DES, so its input must
			// be Base64 text from Encrypt.
			if (encrypt)
			{
				CryptoStream bout = new CryptoStream(fout, tobase, CryptoStreamMode.Write);
				encStream = new CryptoStream(bout, desc.CreateEncryptor(m_desKey, m_desIV), CryptoStreamMode.Write);
			}
			else
			{
				CryptoStream decstream = new CryptoStream(fout, desc.CreateDecryptor(m_desKey, m_desIV), CryptoStreamMode.Write);
				encStream = new CryptoStream(decstream, frombase, CryptoStreamMode.Write);
			}
			
			// main loop reading and writing the data
			while (bytestransfered < datacount) {
				int count = fin.Read(data, 0, lenght);
				encStream.Write(data, 0, count);
				bytestransfered += count;
			}

			// close streams
			encStream.Close();
			fin.Close();
			fout.Close();

			// MemoryStream.ToArray still works after Close.
			byte[] bytes = fout.ToArray();
			// Only ASCII plaintext round-trips.
			return Encoding.ASCII.GetString(bytes);
		}	

		private static byte[] m_desKey = { 1, 2, 3, 4, 5, 6, 7, 8 };
		private static byte[] m_desIV = { 8, 7, 6, 5, 4, 3, 2, 1 };
	}
}
