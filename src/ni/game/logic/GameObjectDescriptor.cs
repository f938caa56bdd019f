/*
 * Holds one entity type's configuration, loaded by unSerialize from JSON, together with its
 * ordered list of features, which are indexed by name. bind applies that configuration to a live
 * entity. It binds each feature in turn, records the entity in a static map keyed by the binding
 * key, registers its role with the descriptor manager, runs the manager's bind hook, and hooks
 * left clicks to fire events. unbind undoes these steps, and its guards make repeated or invalid
 * calls return early. The static map is shared by all descriptors and is emptied only by
 * clearBindMap. emptyDescriptor is a sentinel: bind ignores it, and it never gets its fields
 * through unSerialize.
 */
using ni.events;
using ni.game.based;
using ni.serialization;
using ni.ui;
using ni.utils;
using ni.utils.str;
using ni.game.logic.features;
using App;
using Collections;
using Components;
using Core;
using Spots;
using System;
using System.Collections.Generic;
using Entity = Core.Entity;

namespace ni.game.logic
{
	public class GameObjectDescriptor: ISerializable
	{
		private Str mySelectorColor;
		private Str[] myBaseRole;
		private bool mySpotBlocker;
		private BlockerType myBlockerType;
		private bool myIgnoreSpots;
		
		private Str myRole = Str.Empty;
		private Str myRoleType = Str.Empty;
		private String mySelectorType = String.Empty;
		private Str myName = Str.Empty;
		private Str myIconName = Str.Empty;
		private Str myDescription = Str.Empty;
		private string myLocalizedName = String.Empty;
		private Str mySequence = Str.Empty;
		private Str myObjName = Str.Empty;
		private Str myBindingKey = Str.Empty;

		private readonly List<FeatureBase> myFeatures = new List<FeatureBase>();
		private readonly HashMap<Str, FeatureBase> myFeaturesByName =
			new HashMap<Str, FeatureBase>(false, "");
		/// <summary>
		/// Static map from binding key to the entities currently bound under that key, shared by
		/// every descriptor.
		/// </summary>
		private static readonly HashMap<Str, List<Entity>> myBindEntities =
			new HashMap<Str, List<Entity>>(true, "GameObjectDescriptor.myBindEntities");

		/// <summary>
		/// Its only set fields are the blocker flags; bind returns at once for it, and unbind
		/// returns after removing the entity from the bind map.
		/// </summary>
		public static readonly GameObjectDescriptor emptyDescriptor = new GameObjectDescriptor
		{
			myBlockerType = BlockerType.DisableSpots,
			mySpotBlocker = true
		};

		public BlockerType BlockerType { get => myBlockerType; }

		public static void clearBindMap() { myBindEntities.Clear(); }

		public bool isEmptyDescriptor() { return this == emptyDescriptor; }
		public Str getRole() { return myRole; }
		public Str getName() { return myName; }
		public Str getIconName() { return myIconName; }

		public void setLocalizedName(string localizedName) { myLocalizedName = localizedName; }
		public void setName(Str name) { myName = name; }

		public string LocalizedName => myLocalizedName;
		/// <summary>
		/// Falls back to the name wrapped in percent signs, so "barn" gives "%barn%". A missing
		/// "name.locale" leaves the field null, which also takes the fallback.
		/// </summary>
		public string getLocalizedName()
		{
			if (!String.IsNullOrEmpty(myLocalizedName)) return myLocalizedName;
			return "%" + getName() + "%";
		}

		/** Description of this type of entity. */
		public Str getDescription() { return myDescription; }

		public Str getSequence() { return mySequence; }

		public Str getObjName() { return myObjName; }

		public Str getBindingKey() { return myBindingKey; }

		public bool isSpotBlocker() { return mySpotBlocker; }
		public bool isIgnoreSpots() { return myIgnoreSpots; }
		public IReadOnlyList<FeatureBase> getAllFeatures() { return myFeatures; }

		public FeatureBase getFeature(Str featureName)
		{
			return myFeaturesByName[featureName];
		}
		public Str getRoleType() { return myRoleType; }
		public String getSelectorType() { return mySelectorType; }

		public Str getSelectorColor()
		{
			return mySelectorColor;
		}
		
		public Str[] getBaseRole()
		{
			return myBaseRole;
		}

		public void unSerialize(JsonSerializer serializer)
		{
			myRole = serializer.getStr("role");
			myRoleType = serializer.getStr("roleType");
			mySelectorType = serializer.getString("selectorType", "");
			mySelectorColor = serializer.getStr("selectorColor");

			myName = serializer.getStr("name");
			myIconName = serializer.getStr("iconName");
			myDescription = serializer.getStr("description");
			// Defaults to null rather than an empty string; getLocalizedName handles both.
			myLocalizedName = serializer.getString("name.locale", null);
			mySequence = serializer.getStr("sequence");
			myObjName = serializer.getStr("objName");
			Str baseRole = serializer.getStr("baseRole");
			if (!Str.isNullOrEmpty(baseRole))
			{
				// myBaseRole stays null when "baseRole" is absent or empty.
				myBaseRole = baseRole.split(';');
			}
			mySpotBlocker = serializer.getBool("spotBlocker", false);
			// spotBlocker true forces HardBlocker and ignores "blockerType"; otherwise the default
			// is SmallBlocker.
			myBlockerType = mySpotBlocker ? BlockerType.HardBlocker
				: serializer.getEnum<BlockerType>("blockerType", BlockerType.SmallBlocker);

			myIgnoreSpots = serializer.getBool("ignoreSpots", false);


			// The binding key must exist before the features load, because each feature gets it
			// along with its index.
			myBindingKey = GameObjectDescriptorManager.createBindingKey(
				myName.String, mySequence.String, myObjName.String);

			JsonSerializer.Array features = serializer.getJsonSerializerArray("features");
			if (features != null)
			{
				for (int i = 0; i < features.size(); i++)
				{
					FeatureBase feature = FeatureFabric.loadFromJson(features.getItem(i), myBindingKey, i);
					addFeature(feature);
				}
			}
		}

		/// <summary>
		/// An unknown name finds nothing in the map and does nothing.
		/// </summary>
		public void removeFeature(Str name)
		{
			FeatureBase featureByName = myFeaturesByName[name];
			if (featureByName != null) removeFeature(featureByName);
		}

		public void removeFeature(FeatureBase feature)
		{
			for (int i = myFeatures.Count - 1; i >= 0; i--) if (myFeatures[i] == feature) myFeatures.RemoveAt(i);
			myFeaturesByName.Remove(feature.getName());
		}

		public void addFeature(FeatureBase feature)
		{
			// Removing the same instance first means that re-adding a feature moves it to the end
			// of the list instead of adding it twice.
			removeFeature(feature);
			myFeatures.Add(feature);
			myFeaturesByName.Put(feature.getName(), feature);
		}

		public void serialize(JsonSerializer serializer) { }

		/** Bind game object to entity. GameObjectDescriptor adds some feature to GameObject. */
		public void bind(Entity entity)
		{
			GameContext.GetLogger(LogLevel.debug)?.Log("red",
				"Called GameObjectDescriptor.bind() for entity " + EntityUtils.getEntityNameForLog(entity)
				+ ", myRole = " + myRole + ", myBindingKey = " + myBindingKey);
			if (this == emptyDescriptor)
			{
				return;
			}

			// Character entities with a mesh animator have that animator's name registered as a
			// spot unit threshold before the features bind.
			if (myRoleType == Str.create("character"))
			{
				MeshAnimatorComponent meshAnimatorComponent = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
				if (meshAnimatorComponent != null && meshAnimatorComponent.GetMeshAnimator() != null)
				{
					SpotManager.registerUnitThreshold(meshAnimatorComponent.GetMeshAnimator().getName());
				}
			}

			// Features bind in list order. If one of them kills the entity, the rest are skipped.
			// The entity is then not mapped, not given a role, not hooked for clicks and not
			// marked as bound.
			for (int i = 0; i < myFeatures.Count; i++)
			{
				myFeatures[i].bind(entity);
				if (!entity.isAlive()) return;
			}

			addEntityToMap(myBindingKey, entity);
			GameContext.gameObjectDescriptorManager._addRole(myRole, entity);

			// The hook runs after all features have bound. In unbind the hook runs before the
			// features unbind.
			if (GameObjectDescriptorManager.bindHook != null) GameObjectDescriptorManager.bindHook(entity);
			
			EntityTransform transform = entity.get<EntityTransform>(EntityTransform.index);
			if (transform != null)
			{
				// Clicking the entity fires an EntityClickEvent and the blackboard's "buttonClick"
				// entity events.
				transform.GetBaseObject().addBubbleListener(EventDispatcher._leftClickEvent,
					(_) =>
					{
						GameContext.eventRouter.fireEvent(new EntityClickEvent(entity));
						BlackboardComponent blackboard = entity.get<BlackboardComponent>(BlackboardComponent.index);
						blackboard?.FireEntityEvents("buttonClick");
					});
			}

			GameObjectDescriptorComponent descriptorComponent = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
			if (descriptorComponent != null) descriptorComponent.SetIsBinded(true);
		}

		/** Unbind entity to GameObject. */
		public void unbind(Entity entity)
		{
			// The entity is removed from the bind map before any guard, so even a null entity, an
			// entity already unbound or the empty descriptor still has its map entry removed.
			removeEntityFromMap(myBindingKey, entity);
			if (entity == null)
			{
				GameContext.GetChannelLogger(LogLevel.gameLogic)?.Log("red",
					"Called GameObjectDescriptor.unbind() for null or unbinded entity " + EntityUtils.getEntityNameForLog(entity));
				return;
			}

			BlackboardComponent blackboard = entity.get<BlackboardComponent>(BlackboardComponent.index);
			// An entity with no blackboard, or whose blackboard holds the unbound marker under
			// this binding key, is logged and left untouched.
			if (blackboard == null
				|| blackboard.GetStr(myBindingKey) == SystemStrings.str_unbinded)
			{
				GameContext.GetChannelLogger(LogLevel.gameLogic)?.Log("red",
					"Called GameObjectDescriptor.unbind() for null or unbinded entity " + EntityUtils.getEntityNameForLog(entity));
				return;
			}
			if (this == emptyDescriptor) return;

			GameContext.GetLogger(LogLevel.debug)?.Log("red",
				"Called GameObjectDescriptor.unbind() for entity " + EntityUtils.getEntityNameForLog(entity)
				+ ", myFeatures.Count = " + myFeatures.Count + ", myRole = " + myRole + ", myBindingKey = " + myBindingKey);

			if (GameObjectDescriptorManager.unbindHook != null) GameObjectDescriptorManager.unbindHook(entity);

			for (int i = 0; i < myFeatures.Count; i++)
			{
				myFeatures[i].unbind(entity);
			}

			GameContext.gameObjectDescriptorManager._removeRole(myRole, entity);

			GameObjectDescriptorComponent descriptorComponent = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
			if (descriptorComponent != null) descriptorComponent.SetIsBinded(false);
			// Unbinding fires EntityBindEvent with false once the features, the role and the
			// component flag have been cleared.
			GameContext.eventRouter.fireEvent(new EntityBindEvent(entity, false));
		}

		public void stopFollowingAtPlace(Entity entity)
		{
			// The arrivedAtPlace feature, if present, runs its actions before every feature
			// receives onStopFollowingAtPlace.
			FeatureBase feature = getFeature(SystemStrings.str_arrivedAtPlace);
			feature?.doActions(entity, null);
			for (int i = 0; i < myFeatures.Count; i++)
			{
				myFeatures[i].onStopFollowingAtPlace(entity);
			}
		}

		public void beforeSerialization(Entity entity)
		{
			// Dead entities are skipped, so features only prepare live entities for serialization.
			if (!entity.isAlive()) return;
			for (int i = 0; i < myFeatures.Count; i++)
			{
				myFeatures[i].beforeSerialization(entity);
			}
		}

		// entities stuff
		private static void addEntityToMap(Str bindKey, Entity entity)
		{
			List<Entity> bindedEnts = myBindEntities[bindKey];
			if (bindedEnts == null)
			{
				bindedEnts = new List<Entity>();
				myBindEntities.Put(bindKey, bindedEnts);
			}
			bindedEnts.Add(entity);
		}

		private static void removeEntityFromMap(Str bindKey, Entity entity)
		{
			List<Entity> bindedEnts = myBindEntities[bindKey];
			if (bindedEnts == null) return;
			bindedEnts.Remove(entity);
		}

		public static List<Entity> getEntitiesFromMap(Str bindKey)
		{
			// When no list exists for the key, an empty list is stored and returned. The caller
			// then holds the same live list that addEntityToMap appends to and removeEntityFromMap
			// removes from.
			List<Entity> bindedEnts = myBindEntities[bindKey];
			if (bindedEnts == null)
			{
				bindedEnts = new List<Entity>();
				myBindEntities.Put(bindKey, bindedEnts);
			}
			return bindedEnts;
		}
	}
}
