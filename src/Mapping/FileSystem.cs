/*
 * Thin wrappers over System.IO for checking, listing, sizing and opening files, kept together in
 * one class; each call passes its arguments straight through.
 */
using System.IO;

namespace Garvelix.Mapping
{
	/// <summary>
	/// The file and folder calls of the library.
	/// </summary>
	public static class FileSystem
	{
		public static bool FileExists(string path)
		{
			return File.Exists(path);
		}

		public static bool DirectoryExists(string path)
		{
			return Directory.Exists(path);
		}

		public static long GetFileSize(string path)
		{
			return new FileInfo(path).Length;
		}

		public static string[] GetFiles(string path, string searchPattern)
		{
			return Directory.GetFiles(path, searchPattern);
		}

		public static Stream OpenReadStream(string path)
		{
			// Opens the file read-only and still lets others read it; the caller owns the returned
			// stream and must dispose it.
			return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
		}
	}
}
