/*
 * Hashing helpers: MD5 of a stream as Base64, and SHA-256 over a UTF-8 salt followed by a UTF-8
 * value, with the digest given as Base64 without padding.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace ObvoRia.Util {
	class MakeHash	{
		internal static string DotNetFrameworkMd5Impl(System.IO.Stream s) {
		   	MD5 md = MD5.Create();

			string r = Convert.ToBase64String(md.ComputeHash(s));
			md.Clear();

			return r;
		}

		internal static string QJSha256HashString(string salt, byte[] bytes)
		{
			// Byte input is first turned into unpadded Base64, hashed with the salt, and the
			// digest is encoded the same way.
			return MakeHashString(QJSha256HashBytes(salt, MakeHashString(bytes)));
		}

		internal static byte[] QJSha256HashBytes(string salt, byte[] bytes)
		{
			return QJSha256HashBytes(salt, MakeHashString(bytes));
		}

		internal static byte[] QJSha256HashBytes(string salt, string value)
		{
			SHA256 sha = SHA256.Create();
			var dataToHashb = UTF8Encoding.UTF8.GetBytes(salt);
			var data = new byte[dataToHashb.Length];

			// Feeding the salt and then the value gives the digest of their concatenation.
			sha.TransformBlock(dataToHashb, 0, dataToHashb.Length, data, 0);
			dataToHashb = UTF8Encoding.UTF8.GetBytes(value);
			sha.TransformFinalBlock(dataToHashb, 0, dataToHashb.Length);
			var rb = sha.Hash;
			sha.Clear();

			return rb;
		}

		internal static string MakeHashString(byte[] bytes) {
			var tr = Convert.ToBase64String(bytes);
			// A 32-byte SHA-256 digest encodes to 44 characters ending in one '=', returned as 43.
			if (tr.EndsWith("=="))
			{
				tr = tr.Substring(0, tr.Length - 2);
			} else if (tr.EndsWith("=")) {
				tr = tr.Substring(0, tr.Length - 1);
			}

			return tr;
		}

		internal static string MakeMd5HashString(System.IO.Stream s) { 
			return DotNetFrameworkMd5Impl(s);
		}
	}
}
