/*
 * Tracks the worker entities attached to one base entity, along with a role, a capacity and a
 * main-base flag. addWorker and removeWorker keep the list and each worker's UnitWorkComponent in
 * step, and both schedule an indicator refresh. Once IsRemoved is set, a removal that leaves the
 * list empty fires WorkerBaseReadyForRemove. serialize writes the base and worker guids.
 * unSerialize builds the object at once but turns those guids into entities only inside a deferred
 * link callback.
 */
using System;
using ni.utils.str;
using UnityEngine;
using ni.utils;
using ni.game.logic.Indicators;
using ni.utils.math;
using ni.events;
using App;
using Collections;
using Components;
using Core;
using Entity = Core.Entity;

namespace ni.game.logic {
	public class WorkerBase {
		private Entity myEntity;
		private readonly ItemList<Entity> myWorkers = new ItemList<Entity>(8);
		public EntityList<Entity> Workers { get { return this.myWorkers; } }
		public WorkerBase (Entity entity, Str workerRole, int capacity, bool isMainBase) {
			this.myEntity = entity;
			this.WorkerRole = workerRole;
			this.Capacity = capacity;
			this.IsMainBase = isMainBase;
		}
		/// <summary>
		/// Used only by unSerialize; myEntity stays null until the deferred link assigns it.
		/// </summary>
		private WorkerBase (Str workerRole, int capacity, bool isMainBase) {
			this.WorkerRole = workerRole;
			this.Capacity = capacity;
			this.IsMainBase = isMainBase;
		}

		public Str WorkerRole { get; private set; }
		public Entity Entity { get { return this.myEntity; } }

		private int Capacity { get; set; }

		public bool IsMainBase { get; private set; }

		public Indicator Indicator { get; set; }

		public bool IsRemoved { get; set; }

		/// <summary>
		/// Example: capacity 3 with 3 workers gives false; a capacity read back as the default 0
		/// never has room.
		/// </summary>
		public bool hasFreePlace () {
			return Workers.size() < Capacity;
		}

		/// <summary>
		/// Neither capacity nor duplicates are checked here; afterwards the worker's current and
		/// target base both point at this base's entity.
		/// </summary>
		public void addWorker (Entity worker) {
			myWorkers.add(worker);
			tryUpdateIndicator();
			
			var path = worker.get<UnitWorkComponent>(UnitWorkComponent.index);
			path.CurrentBase = Entity;
			path.TargetBase = Entity;
		}

		/// <summary>
		/// The refresh runs as a zero-delay job, and Indicator is checked again inside it because
		/// the public setter may clear it before the job runs.
		/// </summary>
		private void tryUpdateIndicator () {
			if (Indicator != null) {
				GameContext.jobProcessor.Schedule(0, () => {
					if (Indicator != null) {
						Indicator.update();
					}
				}, "test job", false);
			}
		}

		public void removeWorker (Entity worker) {
			myWorkers.remove(worker);
			tryUpdateIndicator();

			// Fires on every call that finds the list empty while IsRemoved is set, including a
			// call for a worker that was not in the list.
			if (IsRemoved && Workers.size() == 0) {
				GameContext.eventRouter.fireEvent(new WorkerBaseReadyForRemove(Entity));
			}
		}

		public bool contains (Entity worker) {
			return Workers.contains(worker);
		}

		public void removeIndicator () {
			if (this.Indicator != null) {
				this.Indicator.remove();
			}
		}
		
		public void serialize (serialization.JsonSerializer serializer) {
			serializer.add("entity", Entity.getGuid());
			serializer.add("role", WorkerRole.String);
			serializer.add("capacity", Capacity);
			serializer.add("isMainBase", IsMainBase);
			var data = serializer.addArray("workers");
			for (int i = 0; i < myWorkers.size(); i++) {
				data.addItem().add("guid", myWorkers.get(i).getGuid());
			}
		}

		public static WorkerBase unSerialize (serialization.JsonSerializer serializer) {
			var workerBase = new WorkerBase (serializer.getStr("role"), 
				serializer.getInt("capacity", 0), serializer.getBool("isMainBase", false));

			// Guids are resolved only when this callback runs; each restored worker goes through
			// addWorker, so its UnitWorkComponent is repointed and an indicator refresh is
			// scheduled.
			based.LevelObject.addDeferredLink(() => {
				Guid guid = serializer.getGuid("entity", default(Guid));
				workerBase.myEntity = Entity.get(guid);
				
				var array = serializer.getJsonSerializerArray("workers");
				for (int i = 0; i < array.size(); i++) {
					guid = array.getItem(i).getGuid("guid", default(Guid));
					workerBase.addWorker(Entity.get(guid));
				}
			});
			return workerBase;
		}
	}
	/// <summary>
	/// Carries the entity of a base that has been flagged removed and now has no workers.
	/// </summary>
	public class WorkerBaseReadyForRemove : AbstractEvent {
		public readonly Entity Entity;
		public WorkerBaseReadyForRemove (Entity entity) {
			this.Entity = entity;
		}
	}
}
