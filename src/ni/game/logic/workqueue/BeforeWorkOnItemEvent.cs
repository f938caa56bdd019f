/*
 * Event naming an entity about to be worked on; each instance takes a sequence number from a
 * static counter when it is constructed.
 */
using System;
using ni.events;
using Animation2;
using Entity = Core.Entity;

namespace ni.game.logic.workqueue {
	public class BeforeWorkOnItemEvent : AbstractEvent, IComparable {
		private static int __system_indexer;
		public readonly int __system_index;

		public readonly Entity myEntity;
		public BeforeWorkOnItemEvent (Entity entity) {
			__system_index = __system_indexer++;
			this.myEntity = entity;
		}
		/// <summary>
		/// The same entity compares as 0; otherwise earlier-created events sort first, e.g. index 5
		/// against 9 gives -4.
		/// </summary>
		public int CompareTo (object obj) {
			BeforeWorkOnItemEvent other = (BeforeWorkOnItemEvent)obj;
			if (myEntity == other.myEntity) {
				return 0;
			}
			return this.__system_index - other.__system_index;
		}
	}
}
