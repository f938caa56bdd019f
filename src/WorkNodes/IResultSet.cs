namespace WorkNodes
{
	/// <summary>
	/// The rows a table query found (RowCursor), by their position in the result. The result is
	/// also an ICollection of the rows, and disposing it releases the table lock the query took.
	/// </summary>
	internal interface IResultSet
	{
		App.Processing.IResourceStore this[int index] { get; }
	}
}
