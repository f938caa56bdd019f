namespace WorkNodes
{
	/// <summary>
	/// Where a table's files live, as the owner of the table (Database) gives it: the folder and the
	/// database name that the table and index file names start with (FileOpener), and the folder of
	/// the blob files.
	/// </summary>
	internal interface IRecordSource
	{
		/// <summary> The folder of the blob files (BlobFile). </summary>
		string BlobFolder();

		/// <summary> The folder of the database's files. </summary>
		string GlobalPath();

		/// <summary> The database's name. </summary>
		string LocalPath();
	}
}
