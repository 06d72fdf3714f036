// Stand-in for Java.Security.MessageDigest of Xamarin.Android: a real MD5 (the only
// algorithm the game asks for) through .NET's cryptography.
using System.IO;
using System.Security.Cryptography;

namespace Java.Security
{
	public class NoSuchAlgorithmException : Java.Lang.Exception
	{
		public NoSuchAlgorithmException(string message) : base(message)
		{
		}
	}

	public class MessageDigest
	{
		readonly MemoryStream input = new MemoryStream();

		public static MessageDigest GetInstance(string algorithm)
		{
			if (!algorithm.Equals("MD5", System.StringComparison.OrdinalIgnoreCase))
				throw new NoSuchAlgorithmException(algorithm + " MessageDigest not available");
			return new MessageDigest();
		}

		public void Reset()
		{
			input.SetLength(0);
		}

		public void Update(byte[] bytes)
		{
			input.Write(bytes, 0, bytes.Length);
		}

		public byte[] Digest()
		{
			byte[] result = MD5.HashData(input.ToArray());
			Reset();
			return result;
		}
	}
}
