/*
 * Encrypts and decrypts strings with Rijndael, using a key and IV derived from a password;
 * encryption returns Base64 text and decryption takes it back. The public overloads turn text into
 * UTF-16 bytes and derive the key material. They then call private byte-level helpers that push
 * the data through a CryptoStream into memory.
 */
using System;
using System.IO;
using System.Text;

namespace Ralbevel.ApplicationAssembly
{
    public class Encryption
    {
		//-----------------------------------------------------------------------------
		#region DEFINES
		//-----------------------------------------------------------------------------

		public const String c_sCryptKey = "CRYPT_KEY_PLACEHOLDER";
		
		/// <summary>
		/// Rijndael.Create defaults to CBC mode with PKCS7 padding. Closing the CryptoStream writes
		/// the final padded block, so ToArray must come after Close.
		/// </summary>
		private static byte[] EncryptString(byte[] clearText, byte[] Key, byte[] IV)
		{
			MemoryStream ms = new MemoryStream();
			System.Security.Cryptography.Rijndael alg = System.Security.Cryptography.Rijndael.Create();
			alg.Key = Key;
			alg.IV = IV;
			System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, alg.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
			cs.Write(clearText, 0, clearText.Length);
			cs.Close();
			return ms.ToArray();
		}
		public static String EncryptString(String clearText, String Password)
		{
			byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);
			// DecryptString uses the same salt, so both sides derive identical key and IV bytes
			// from the same password.
			byte[] salt = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
			System.Security.Cryptography.PasswordDeriveBytes pdb = new System.Security.Cryptography.PasswordDeriveBytes(Password, salt);
			// GetBytes(32) is read before GetBytes(16) because successive calls continue one byte
			// stream. The first 32 bytes become the 256-bit key and the next 16 the IV, and
			// DecryptString must read them in the same order.
			return Convert.ToBase64String(
				EncryptString(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16))
			);
		}

		private static byte[] DecryptString(byte[] cipherData, byte[] Key, byte[] IV)
		{
			MemoryStream ms = new MemoryStream();
			System.Security.Cryptography.Rijndael alg = System.Security.Cryptography.Rijndael.Create();
			alg.Key = Key;
			alg.IV = IV;
			System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, alg.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
			cs.Write(cipherData, 0, cipherData.Length);
			cs.Close();
			return ms.ToArray();
		}
		public static String DecryptString(String cipherText, String Password)
		{
			byte[] cipherBytes = Convert.FromBase64String(cipherText);
			byte[] salt = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
			System.Security.Cryptography.PasswordDeriveBytes pdb = new System.Security.Cryptography.PasswordDeriveBytes(Password, salt);
			// A wrong password or altered text usually fails the padding check and throws
			// CryptographicException when the stream closes; text that is not Base64 throws
			// FormatException one step earlier.
			byte[] decryptedData = DecryptString(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));
			return System.Text.Encoding.Unicode.GetString(decryptedData);
		}
		#endregion
	}
}
