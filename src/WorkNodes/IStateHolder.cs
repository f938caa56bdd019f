using System.Collections;

namespace WorkNodes
{
	using Animation2;
	using Collections;
	using App;
	using App.Processing;

	/// <summary>
	/// An index of a Table (PersistentIndex): keys of one column, or a compound index of two
	/// columns, each with the row offsets that hold it.
	/// </summary>
	internal interface IStateHolder
	{
		/// <summary> The index name; for a single-column index, the column it indexes. </summary>
		string Caption();

		/// <summary> The first column of a compound index. </summary>
		string Tooltip();

		/// <summary> The second column of a compound index. </summary>
		string Key();

		/// <summary> The number of nodes in the index. </summary>
		int Count();

		/// <summary> The search key, for a single-column index. </summary>
		IndexKey GetState();

		/// <summary> The search key of the first column of a compound index. </summary>
		IndexKey GetPreviousState();

		/// <summary> The search key of the second column of a compound index. </summary>
		IndexKey GetDefaultState();

		/// <summary> The stored key equal to dbKey, or null. </summary>
		IndexKey Transform(IndexKey dbKey);

		/// <summary> Inserts value with the row offset. </summary>
		int Lookup(object value, int offset);

		/// <summary> Removes one offset of key. </summary>
		void Assign(IndexKey key, int offset);

		/// <summary> Collects the offsets of all keys, in key order. </summary>
		void Apply(IntSet offsets);

		/// <summary> Collects the offsets of the keys from start to end. </summary>
		void Merge(IntSet offsets, IndexKey start, IndexKey end);

		/// <summary> Collects the offsets of the compound keys that follow key and share its first value. </summary>
		void MergeSorted(IntSet offsets, IndexKey key, IComparer comparer);

		/// <summary> Empties the index in memory. </summary>
		void Shrink();

		/// <summary> Writes the index to its file. </summary>
		void Rebuild();
	}
}
