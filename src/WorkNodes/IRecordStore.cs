namespace WorkNodes
{
	/// <summary>
	/// The design side of a table (Table), as its indexes (PersistentIndex) see it: the database it
	/// belongs to, its name, the database's structure version and the mode it was opened in.
	/// </summary>
	internal interface IRecordStore
	{
		/// <summary> The structure version of the database the table belongs to. </summary>
		int Size();

		/// <summary> The database the table belongs to. </summary>
		IRecordSource Owner();

		/// <summary> The table's name, which its files are named after. </summary>
		string Path();

		DatabaseMode Mode();
	}
}
