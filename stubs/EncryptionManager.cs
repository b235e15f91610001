// Stand-in for the outside encryption library that src/Element.cs imports; see README.md.
namespace Infor.Security.Cryptography
{
	/// <summary>
	/// Hands out an instance of the encryption algorithm T.
	/// </summary>
	public class EncryptionManager<T> where T : new()
	{
		private readonly T _Algorithm = new T();

		public T Algorithm
		{
			get { return _Algorithm; }
		}
	}
}
