namespace WorkNodes
{
	/// <summary>
	/// The query side of a table (Table): its rows are asked for by column values and come back as
	/// an IResultSet. Nothing queries through the interface itself; callers use Table.
	/// </summary>
	internal interface IQueryBuilder
	{
	}
}
