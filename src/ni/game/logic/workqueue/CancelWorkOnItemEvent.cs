/*
 * Event for work cancelled on an entity that also carries the WorkOrder; each instance is numbered
 * from this class's own static counter.
 */
using System;
using ni.events;
using Core;

namespace ni.game.logic.workqueue {
	public class CancelWorkOnItemEvent : AbstractEvent, IComparable {
		private static int __system_indexer;
		public readonly int __system_index;

		public readonly Entity myEntity;
		public readonly WorkOrder myWorkRequest;
		public CancelWorkOnItemEvent (Entity entity, WorkOrder workRequest) {
			__system_index = __system_indexer++;
			this.myEntity = entity;
			this.myWorkRequest = workRequest;
		}
		/// <summary>
		/// Matches entities with Equals and ignores the work order; events for different entities
		/// are ordered by creation index.
		/// </summary>
		public int CompareTo (object obj) {
			CancelWorkOnItemEvent other = (CancelWorkOnItemEvent)obj;
			if (myEntity.Equals(other.myEntity)) {
				return 0;
			}
			return this.__system_index - other.__system_index;
		}
	}
}
