using System;
using System.IO;
using System.Security.Cryptography;

namespace prirovik.utils
{
	public static class CryptUtils
	{
		/// <summary>
		/// Lowercase hex SHA-1 of the rest of the stream.
		/// </summary>
		public static string ComputeHash(Stream stream)
		{
			return Convert.ToHexStringLower(SHA1.HashData(stream));
		}

		public static string ComputeHashWhile(Stream stream, Action<Stream> action)
		{
			long size;
			return ComputeHashWhile(stream, action, out size);
		}

		/// <summary>
		/// Hands the action a stream over the given one and returns the SHA-1 of what the action read
		/// through it; size is the number of bytes read.
		/// </summary>
		public static string ComputeHashWhile(Stream stream, Action<Stream> action, out long size)
		{
			using (var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA1))
			{
				long count = 0;
				action(new StreamWithEvents(stream, (buffer, offset, read) =>
				{
					hash.AppendData(buffer, offset, read);
					count += read;
				}, null));
				size = count;
				return Convert.ToHexStringLower(hash.GetHashAndReset());
			}
		}
	}
}
