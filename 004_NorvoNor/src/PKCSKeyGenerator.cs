/*
 * Derives a symmetric key and IV from a passphrase and salt by hashing them many times, then uses
 * them to encrypt and decrypt strings. Encrypt and Decrypt pick a length of 32 or 16 from
 * NeonGlobals.EnableFIPSEncryption. The public constructor runs Generate with a fixed passphrase
 * and salt, 20 iterations and one segment. Generate fills key and iv and selects AES with SHA-256
 * or DES with MD5. Encrypted text is Base64, and both directions log any exception and return an
 * empty string.
 */
namespace NorvoNor
{
	using System;
	using System.IO;
	using System.Security.Cryptography;
	using System.Text;

	public class PKCSKeyGenerator
	{
		/// <summary>
		/// A hashLength of 32 selects AES with SHA-256; any other value selects DES with MD5.
		/// </summary>
		private const int SECURE_256_BIT_LENGTH = 32;
		private const int SECURE_128_BIT_LENGTH = 16;

		private byte[] key;
		private byte[] iv;
        /// <summary>
        /// Set by Generate; Encryptor and Decryptor build their transforms from it.
        /// </summary>
        private SymmetricAlgorithm des;
        public byte[] Key { get { return this.key; } }

		public byte[] IV { get { return this.iv; } }

		/// <summary>
		/// Each access builds a new transform from the current key and IV.
		/// </summary>
		public ICryptoTransform Encryptor { get { return des.CreateEncryptor(this.key, this.iv); } }

		public ICryptoTransform Decryptor { get { return des.CreateDecryptor(this.key, this.iv); } }

		public PKCSKeyGenerator(int hashLength)
		{
			// The arrays are sized here because Generate copies into them. For 16 each array is 8
			// bytes, the DES key and block size. For 32 each is 16 bytes, a 128-bit AES key with
			// its 16-byte block.
			key = new byte[hashLength / 2];
			iv = new byte[hashLength / 2];
			Generate("PLACEHOLDER_PASSPHRASE", Encoding.UTF8.GetBytes("PLACEHOLDER_SALT"), 20, 1, hashLength);
		}

		private PKCSKeyGenerator(string keystring, byte[] salt, int md5iterations, int segments, int hashLength)
		{
			Generate(keystring, salt, md5iterations, segments, hashLength);
		}

		public ICryptoTransform Generate(string keystring, byte[] salt, int md5iterations, int segments, int hashLength)
		{
			int size = hashLength;
			try
			{
				HashAlgorithm hasher = null;

				if (size == SECURE_256_BIT_LENGTH)
				{
					des = new AesCryptoServiceProvider();
					hasher = SHA256.Create();
				}
				else
				{
					des = new DESCryptoServiceProvider();
					hasher = new MD5CryptoServiceProvider();
				}

				// rawkey holds one hash-sized slot per segment; with size 16 and one segment it is
				// 16 bytes, exactly one MD5 digest.
				byte[] rawkey = new byte[size * segments];
				byte[] keyBytes = Encoding.UTF8.GetBytes(keystring);

				// copy all keys and salt into an array
				byte[] concatenatedHashes = new byte[keyBytes.Length + salt.Length];
				Array.Copy(keyBytes, concatenatedHashes, keyBytes.Length);
				Array.Copy(salt, 0, concatenatedHashes, keyBytes.Length, salt.Length);
				byte[] lastSegment = null;

				byte[] result = new byte[size + concatenatedHashes.Length];

				// Segment 0 hashes passphrase plus salt. Each later segment hashes the previous
				// digest followed by passphrase and salt, so the digests chain.
				for (int j = 0; j < segments; j++)
				{
					if (j == 0)
					{
						lastSegment = concatenatedHashes;
					}
					else
					{
						// copy the last round into the result
						Array.Copy(lastSegment, result, lastSegment.Length);
						// add the previous round to the calculation
						Array.Copy(concatenatedHashes, 0, result, lastSegment.Length, concatenatedHashes.Length);
						lastSegment = result;
					}

					// Hash N number of times
					for (int i = 0; i < md5iterations; i++)
					{
						// Each pass hashes the previous digest, so with 20 iterations the key
						// material is the 20th nested hash.
						lastSegment = hasher.ComputeHash(lastSegment);
					}

					// copy the results of the last hash into our key array
					Array.Copy(lastSegment, 0, rawkey, (j * size), lastSegment.Length);
				}

				// Example: with hashLength 16, the 16-byte MD5 result goes into rawkey, bytes 0–7
				// become the key and bytes 8–15 the IV. With 32, SHA-256's 32 bytes split into a
				// 16-byte key and a 16-byte IV.
				int bytesPerBlock = hashLength / 2;

				// copy the first part of the hash into the key
				Array.Copy(rawkey, 0, key, 0, bytesPerBlock);
				// copy the second part of the hash into the IV
				Array.Copy(rawkey, bytesPerBlock, iv, 0, bytesPerBlock);
				return this.Encryptor;
			}
			catch (Exception ex)
			{
				// On failure the exception is logged and null is returned; key and iv keep
				// whatever they held before.
				Logger.Log(ex, LogLevel.Error);
			}

			return null;
		}


		private static string Decrypt(string sValue, int length)
		{
			try
			{
				Logger.Log("Decrypt() for length: " + length, LogLevel.Info);
				PKCSKeyGenerator d = new PKCSKeyGenerator(length);
				byte[] bValue = Convert.FromBase64String(sValue);
				// TransformFinalBlock decrypts the whole buffer in one call, and the bytes are
				// then read back as UTF-8.
				return Encoding.UTF8.GetString(d.Decryptor.TransformFinalBlock(bValue, 0, bValue.Length));
			}
			catch (Exception ex)
			{
				Logger.Log(ex, LogLevel.Error);
			}

			// Bad Base64, a wrong key or bad padding all end here, so callers see an empty string
			// rather than an exception.
			return "";
		}

		private static string Encrypt(string sValue, int length)
		{
			try
			{
				Logger.Log("Encrypt() for length: " + length, LogLevel.Info);

				PKCSKeyGenerator g = new PKCSKeyGenerator(length);
				byte[] sValueBytes = Encoding.UTF8.GetBytes(sValue);
				return Convert.ToBase64String(g.Encryptor.TransformFinalBlock(sValueBytes, 0, sValueBytes.Length));
			}
			catch (Exception ex)
			{
				Logger.Log(ex, LogLevel.Error);
			}

			return "";
		}

		public static string Decrypt(string value)
		{
			// The flag must have the same value when encrypting and when decrypting, because the
			// two lengths use different algorithms and keys.
			if (NeonGlobals.EnableFIPSEncryption)
			{
				return Decrypt256(value);
			}

			return Decrypt128(value);
		}

		public static string Encrypt(string value)
		{
			if (NeonGlobals.EnableFIPSEncryption)
			{
				return Encrypt256(value);
			}

			return Encrypt128(value);
		}

		private static string Encrypt128(string sValue)
		{
			return Encrypt(sValue, SECURE_128_BIT_LENGTH);
		}

		private static string Encrypt256(string sValue)
		{
			return Encrypt(sValue, SECURE_256_BIT_LENGTH);
		}

		private static string Decrypt128(string sValue)
		{
			return Decrypt(sValue, SECURE_128_BIT_LENGTH);
		}

		private static string Decrypt256(string sValue)
		{
			return Decrypt(sValue, SECURE_256_BIT_LENGTH);
		}
	}
}
