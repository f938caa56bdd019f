namespace WorkNodes
{
	/// <summary>
	/// The description of one table: its name, the mode its database was opened in, whether it has
	/// changes not yet flushed, and the counter that gives each new row of the table its id.
	/// </summary>
	internal class TableStructure
	{
		private readonly string _name;
		private readonly DatabaseMode _mode;
		private bool _modified;
		private int _nextId;

		internal TableStructure(string name, DatabaseMode mode)
		{
			_name = name;
			_mode = mode;
		}

		public string GetName()
		{
			return _name;
		}

		public DatabaseMode GetMode()
		{
			return _mode;
		}

		/// <summary> A table is open when its database's files were read back. </summary>
		public bool IsOpen()
		{
			return _mode == DatabaseMode.Open;
		}

		public void SetModified(bool modified)
		{
			_modified = modified;
		}

		/// <summary> Ids are handed out from 0 on, each once, until ResetId. </summary>
		public int NextId()
		{
			return _nextId++;
		}

		public void ResetId()
		{
			_nextId = 0;
		}
	}
}
