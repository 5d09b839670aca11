using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Garvelix.Aviation.Tests
{
	/// <summary>
	/// Where the tests find the repository's resources folder.
	/// </summary>
	internal static class TestData
	{
		public static string ResourcesFolder
		{
			get
			{
				DirectoryInfo folder = new DirectoryInfo(AppContext.BaseDirectory);
				while (!Directory.Exists(Path.Combine(folder.FullName, "resources")))
					folder = folder.Parent;
				return Path.Combine(folder.FullName, "resources");
			}
		}
	
		/// <summary>
		/// Writes a chart file in the layout that SkyDataManager reads: the header, the table of
		/// packed files, then their bytes.
		/// </summary>
		public static void WriteChart(string path, string name, string country, int part, DateTime produced, IList<KeyValuePair<string, byte[]>> files)
		{
			using (BinaryWriter writer = new BinaryWriter(File.Create(path), Encoding.UTF8))
			{
				writer.Write(0x534B5944);
				writer.Write(name);
				writer.Write(country);
				writer.Write(part);
				writer.Write(produced.ToBinary());
				writer.Write(produced.ToBinary());
				writer.Write(produced.AddDays(28).ToBinary());
				long tableSize = 4;
				foreach (KeyValuePair<string, byte[]> file in files)
					tableSize += Encoding.UTF8.GetByteCount(file.Key) + 1 + 16;
				long offset = writer.BaseStream.Position + tableSize;
				writer.Write(files.Count);
				foreach (KeyValuePair<string, byte[]> file in files)
				{
					writer.Write(file.Key);
					writer.Write(offset);
					writer.Write((long)file.Value.Length);
					offset += file.Value.Length;
				}
				foreach (KeyValuePair<string, byte[]> file in files)
					writer.Write(file.Value);
			}
		}
	}
}
