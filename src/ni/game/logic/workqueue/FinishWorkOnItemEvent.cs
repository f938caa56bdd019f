/*
 * Event pairing a worker with the entity it finished working on; each instance is numbered by a
 * static counter at creation.
 */
using System;
using ni.events;
using Animation2;
using Entity = Core.Entity;

namespace ni.game.logic.workqueue {
	public class FinishWorkOnItemEvent : AbstractEvent, IComparable {
		private static int __system_indexer;
		public readonly int __system_index;

		public readonly Entity myWorker;
		public readonly Entity myEntity;
		public FinishWorkOnItemEvent (Entity worker, Entity entity) {
			__system_index = __system_indexer++;
			this.myEntity = entity;
			this.myWorker = worker;
		}
		/// <summary>
		/// Compares as 0 only when worker and entity both match; otherwise earlier-created events
		/// sort first.
		/// </summary>
		public int CompareTo (object obj) {
			FinishWorkOnItemEvent other = (FinishWorkOnItemEvent)obj;
			if (myWorker == other.myWorker && myEntity == other.myEntity) {
				return 0;
			}
			return this.__system_index - other.__system_index;
		}
	}
}
