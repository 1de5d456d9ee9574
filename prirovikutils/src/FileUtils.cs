using System;
using System.IO;

namespace prirovik.utils
{
	/// <summary>
	/// Path and file helpers for local paths and for the store's virtual paths ("/a/b.txt" for a
	/// file, "/a/b/" for a folder).
	/// </summary>
	public static class FileUtils
	{
		/// <summary>
		/// A relative name is resolved against the program's own folder, not the working folder.
		/// </summary>
		public static string GetFullPath(string filename)
		{
			return Path.GetFullPath(filename, AppContext.BaseDirectory);
		}

		/// <summary>
		/// The last part of a path: "/a/b.txt" gives "b.txt", the folder "/a/b/" gives "b", "/" gives "".
		/// </summary>
		public static string GetFileName(this string path)
		{
			return Path.GetFileName(trimFolder(path));
		}

		/// <summary>
		/// The folder that holds a path, without a trailing slash: "/a/b.txt" and "/a/b/" give "/a",
		/// "/b.txt" gives "/".
		/// </summary>
		public static string GetDirectoryName(string path)
		{
			return Path.GetDirectoryName(trimFolder(path));
		}

		public static string CombinePath(this string path, string name)
		{
			return Path.Combine(path, name);
		}

		/// <summary>
		/// Writes the whole stream to the file, replacing it, and disposes the stream. A missing folder
		/// of the file is made.
		/// </summary>
		public static void SaveToFile(this Stream stream, string filename)
		{
			CreateDir(Path.GetDirectoryName(Path.GetFullPath(filename)));
			using (stream)
			using (var file = System.IO.File.Create(filename))
				SaveToStream(stream, file);
		}

		public static void SaveToStream(Stream source, Stream target)
		{
			source.CopyTo(target);
		}

		public static void CreateDir(string path)
		{
			Directory.CreateDirectory(path);
		}

		private static string trimFolder(string path)
		{
			return path.Length > 1 ? path.TrimEnd('/') : path;
		}
	}
}
