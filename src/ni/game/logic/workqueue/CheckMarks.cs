/*
 * Keeps a static map from each marked entity to the checkmark entity created for it, and mirrors
 * the mark in the entity's blackboard under hasCheckmark. add, remove and removeAll update the
 * map, the blackboard flag and the checkmark object, and fire a CheckMarkEvent for each change.
 * The static constructor registers listeners that empty the map on a levelCompleted trigger or a
 * level unload. It also registers a listener that makes each CheckMarkEvent run the entity's
 * checkmark-added or checkmark-removed feature actions.
 */
using System.Collections.Generic;
using ni.utils;
using ni.utils.str;
using ni.game.based;
using ni.game.logic;
using ni.events;
using ni.game.logic.features;
using App;
using Collections;
using Components;
using Core;
using Spots;
using Entity = Core.Entity;

namespace ni.game.logic.workqueue {
	public static class CheckMarks {
		private static readonly HashMap <Entity, Entity> mapCheckMarks;
		public static readonly Str str_hasCheckmark = Str.create("hasCheckmark");
		/// <summary>
		/// As a static constructor this runs once, the first time CheckMarks is used, so the
		/// listeners exist only from then on.
		/// </summary>
		static CheckMarks() {
			mapCheckMarks = new HashMap <Entity, Entity>(true, "CheckMarks.mapCheckMarks");
			GameContext.eventRouter.registerListener <TriggerCompletedEvent>((action) => {
				var text = action.TRIGGER_ACTION.ToString();
				// Only the levelCompleted trigger action clears the marks; other actions are
				// ignored.
				switch(text) {
					case "levelCompleted": {
						removeAll();
						break;
					}
				}
			});
			GameContext.eventRouter.registerListener <LevelUnLoadedEvent> ((evt) => {
				removeAll();
			});
			GameContext.eventRouter.registerListener <CheckMarkEvent> (checkmarkEventListenerHolder);
		}

		public static void add (Entity entity) {
			mapCheckMarks.Put(entity, EntityUtils.addCheckmark(entity));
			entity.get <BlackboardComponent> (BlackboardComponent.index).SetBool(str_hasCheckmark, true);
			GameContext.eventRouter.fireEvent <CheckMarkEvent> (new CheckMarkEvent (entity, true));
		}
		/// <summary>
		/// Does nothing for an entity with no mapped checkmark; workCancel is only passed on as the
		/// event's isCanceled flag.
		/// </summary>
		public static void remove (Entity entity, bool workCancel = false) {
			Entity obj = mapCheckMarks[entity];
			if (obj != null) {
				mapCheckMarks.Remove(entity);
				entity.get <BlackboardComponent> (BlackboardComponent.index).RemoveValue(str_hasCheckmark);
				EntityUtils.destroyCheckmark(entity, obj);
				GameContext.eventRouter.fireEvent <CheckMarkEvent> (new CheckMarkEvent (entity, false, workCancel));
			}
		}

		/// <summary>
		/// Destroys each checkmark and fires its event while iterating, then empties the map once
		/// after the loop instead of removing entries one by one.
		/// </summary>
		public static void removeAll () {
			var enumerator = mapCheckMarks.GetEnumerator();
			while (enumerator.MoveNext()) {
				var entry = (HashMap <Entity, Entity>.Entry) enumerator.Current;
				if (entry != null && entry.Value != null) {
					var entity = entry.Key;
					entity.get <BlackboardComponent> (BlackboardComponent.index).RemoveValue (str_hasCheckmark);
					EntityUtils.destroyCheckmark (entity, entry.Value);
					GameContext.eventRouter.fireEvent <CheckMarkEvent> (new CheckMarkEvent (entity, false));
				}
			}
			mapCheckMarks.Clear();
		}

        public static bool isEntityMarked (Entity entity) {
			// A null lookup result counts as unmarked.
			return mapCheckMarks[entity] != null;
		}

		/// <summary>
		/// Runs for every CheckMarkEvent, including those fired by this class. Invalid entities,
		/// entities without a descriptor component and descriptors lacking the feature are all
		/// skipped.
		/// </summary>
		public static void checkmarkEventListenerHolder (CheckMarkEvent evt) {
			if (EntityUtils.isEntityValid(evt.targetEntity)) {
				var features = evt.targetEntity.get <GameObjectDescriptorComponent> (GameObjectDescriptorComponent.index);
				if (features != null) {
					if (evt.isAdded == true) {
						FeatureBase featureAdded = features.GetGameObjectDescriptor().getFeature (SystemStrings.str_checkmarkAdded);
						if (featureAdded != null) {
							featureAdded.doActions(evt.targetEntity);
						}
					}
					else {
						FeatureBase featureRemoved = features.GetGameObjectDescriptor().getFeature (SystemStrings.str_checkmarkRemoved);
						if (featureRemoved != null) {
							featureRemoved.doActions(evt.targetEntity);
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// isCanceled is true only when remove is called with workCancel; removeAll always reports
	/// false.
	/// </summary>
	public class CheckMarkEvent : AbstractEvent {
		public readonly Entity targetEntity;
        public readonly bool isAdded;
		public readonly bool isCanceled;
        public CheckMarkEvent (Entity targetEntity, bool isAdded, bool isCanceled = false) {
			this.isAdded = isAdded;
			this.targetEntity = targetEntity;
			this.isCanceled = isCanceled;
		}
	}
}
