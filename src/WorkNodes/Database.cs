namespace WorkNodes
{
	/// <summary>
	/// A database of tables (Table) kept in files: the folder they live in, the database's name
	/// that their file names start with, its structure version and how many rows each table keeps
	/// cached.
	/// </summary>
	internal class Database : IRecordSource
	{
		private readonly string _path;
		private readonly string _name;
		private readonly int _version;
		private readonly int _cacheSize;

		internal Database(string path, string name, int version, int cacheSize)
		{
			_path = path;
			_name = name;
			_version = version;
			_cacheSize = cacheSize;
		}

		/// <summary> How many rows each table keeps cached. </summary>
		public int CacheSize()
		{
			return _cacheSize;
		}

		/// <summary>
		/// The structure version; files written before version 3 hold an extra integer in each
		/// index file.
		/// </summary>
		public int Index()
		{
			return _version;
		}

		public string GlobalPath()
		{
			return _path;
		}

		public string LocalPath()
		{
			return _name;
		}

		public string Subtitle()
		{
			return GlobalPath();
		}

		public string Title()
		{
			return LocalPath();
		}

		/// <summary> Blob files are kept in the database's folder. </summary>
		public string BlobFolder()
		{
			return GlobalPath();
		}
	}
}
