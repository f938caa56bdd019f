/*
 * Event pairing an entity with the worker starting on it; each instance gets its creation index
 * from this class's own static counter.
 */
using System;
using ni.events;
using Animation2;
using Entity = Core.Entity;

namespace ni.game.logic.workqueue {
	public class StartWorkOnItemEvent : AbstractEvent, IComparable {
		private static int __system_indexer;
		public readonly int __system_index;

		
		public readonly Entity myEntity;
		public readonly Entity myWorker;
		public StartWorkOnItemEvent (Entity entity, Core.Entity worker) {
			__system_index = __system_indexer++;
			this.myEntity = entity;
			this.myWorker = worker;
		}
		/// <summary>
		/// Equal only when entity and worker both match; otherwise ordered by creation index, e.g.
		/// 2 against 7 gives -5.
		/// </summary>
		public int CompareTo (object obj) {
			StartWorkOnItemEvent other = (StartWorkOnItemEvent)obj;
			if (myEntity == other.myEntity && myWorker == other.myWorker) {
				return 0;
			}
			return this.__system_index - other.__system_index;
		}
	}
}
