/*
 * Wraps each value in a WeakReference before storing it in the int-keyed table, so stored objects
 * can still be garbage collected. Reads return the target, or null once it is collected, and
 * enumeration skips entries whose target is no longer alive.
 */
using System;
using System.Collections;
using Collections;
namespace Lifecycle
{
	public class WeakValueIntTable : IntObjectHashTable
	{
		private class WeakValueEnumerator : IntObjectHashTable.IntObjectEnumerator
		{
			public WeakValueEnumerator(IntObjectHashTable.IntObjectEntry[] hashTable, int count)
				: base(hashTable, count)
			{
			}

			public override bool MoveNext()
			{
				while (base.MoveNext())
				{
					if (((WeakReference)((IntObjectHashTable.IntObjectEntry)Current).Value).IsAlive)
					{
						return true;
					}
				}
				return false;
			}
		}

		public WeakValueIntTable()
		{
		}

		public WeakValueIntTable(int capacity)
			: base(capacity)
		{
		}

		public override bool Put(int key, object value)
		{
			return base.Put(key, new WeakReference(value));
		}

		public override object this[int key]
		{
			get
			{
				// Reads the stored WeakReference through Lookup, because calling the indexer here
				// would re-enter this override.
				object value = Lookup(key);
				if (value != null)
				{
					return ((WeakReference)value).Target;
				}
				return null;
			}
			set
			{
				Put(key, value);
			}
		}

		public override IEnumerator GetEnumerator()
		{
			return new WeakValueEnumerator(m_HashTable, m_iCount);
		}
	}
}
