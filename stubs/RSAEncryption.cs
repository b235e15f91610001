// Stand-in for the outside encryption library that src/Element.cs imports; see README.md.
namespace Infor.Security.Cryptography.EncryptionAlgorithms
{
	using System;
	using System.Security.Cryptography;
	using System.Text;

	/// <summary>
	/// RSA encryption with a key kept in a named key container, so a value encrypted in one run
	/// decrypts in the next. An encrypted value is EncryptedPrefix followed by Base64.
	/// </summary>
	public class RSAEncryption
	{
		private const string KeyContainerName = "Welririx.Core.ConfigurationNew.RSAEncryption";

		public string EncryptedPrefix
		{
			get { return "{RSA}"; }
		}

		public string Encrypt(string plainText)
		{
			byte[] plain = Encoding.UTF8.GetBytes(plainText);
			return EncryptedPrefix + Convert.ToBase64String(Run(rsa => rsa.Encrypt(plain, true)));
		}

		/// <summary>
		/// With allowPlainText a value without EncryptedPrefix comes back as it is; without it,
		/// such a value throws.
		/// </summary>
		public string Decrypt(string value, bool allowPlainText)
		{
			if (!value.StartsWith(EncryptedPrefix))
			{
				if (allowPlainText)
				{
					return value;
				}
				throw new FormatException("The value is not encrypted.");
			}

			byte[] cipher = Convert.FromBase64String(value.Substring(EncryptedPrefix.Length));
			return Encoding.UTF8.GetString(Run(rsa => rsa.Decrypt(cipher, true)));
		}

		/// <summary>
		/// The key container is opened under a lock, so that the first use creates one key only.
		/// </summary>
		private static byte[] Run(Func<RSACryptoServiceProvider, byte[]> operation)
		{
			lock (typeof(RSAEncryption))
			{
				using (var rsa = new RSACryptoServiceProvider(2048, new CspParameters { KeyContainerName = KeyContainerName }))
				{
					return operation(rsa);
				}
			}
		}
	}
}
