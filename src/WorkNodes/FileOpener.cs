using System.IO;

namespace WorkNodes
{
	/// <summary>
	/// Names and opens the files of a database: one file for each table and one for each index of
	/// a table, in the database's folder, named after the database, the table and the index.
	/// </summary>
	internal static class FileOpener
	{
		/// <summary> The file of a table, e.g. "folder/game.Units.table". </summary>
		public static string GetPath(string folder, string databaseName, string tableName)
		{
			return Path.Combine(folder, databaseName + "." + tableName + ".table");
		}

		/// <summary> The file of an index, e.g. "folder/game.Units.Name.index". </summary>
		public static string BuildPath(string folder, string databaseName, string tableName, string indexName)
		{
			return Path.Combine(folder, databaseName + "." + tableName + "." + indexName + ".index");
		}

		/// <summary>
		/// Opens the file for reading and writing, with a buffered stream over it that the caller
		/// reads and writes through.
		/// </summary>
		public static void Open(string path, FileMode mode, out FileStream file, out BufferedStream stream)
		{
			file = new FileStream(path, mode, FileAccess.ReadWrite);
			stream = new BufferedStream(file);
		}

		public static void OpenStream(string path, FileMode mode, out FileStream file, out BufferedStream stream)
		{
			Open(path, mode, out file, out stream);
		}
	}
}
