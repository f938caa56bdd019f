namespace WorkNodes
{
	/// <summary>
	/// How a database's tables were opened: None when the database is made anew, so there are no
	/// saved indexes to read back (PersistentIndex.Clear); Open when its files are read back.
	/// </summary>
	internal enum DatabaseMode
	{
		None,
		Open
	}
}
