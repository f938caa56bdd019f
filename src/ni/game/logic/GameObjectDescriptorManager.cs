/*
 * Keeps registries that map roles and binding keys to descriptors, roles to entity factories, role
 * types to setup handlers, recipe names to craft recipes, and roles to lists of entities.
 * createAndBindEntity builds an entity from a registered factory or from the descriptor's animator
 * name. It then runs the role-type handler, sets the descriptor's sequence, parents the entity
 * under the level object and binds it. bindEntity picks a descriptor by explicit signature, or
 * else by the entity's animator name, current sequence and object name, falling back to the empty
 * descriptor. It then swaps that descriptor onto the entity's descriptor component, binds it and
 * fires an EntityBindEvent, so descriptors must be registered before matching entities are created
 * or bound.
 */
namespace ni.game.logic {
	using UnityEngine;
	using Spine.Unity;
	using System.Collections.Generic;
	using System;
	using Collections;
	using Core;
	using Components;
	using ni;
	using ni.utils.str;
	using Spots;
	using ni.serialization;
	using ni.utils;
	using ni.events;
	using ni.game.based;
	using ni.animation.mesh;
	using ni.game.logic.features;
	using ni.game.logic.craft;
	using Entity = Core.Entity;

	public class GameObjectDescriptorManager {
		public static GameObjectDescriptorManager.DelegateBindingHook bindHook;
		public static GameObjectDescriptorManager.DelegateBindingHook unbindHook;

		/// <summary>
		/// Both maps are filled together by registerDescriptor: myRoles is keyed by the
		/// descriptor's role, myBindings by its binding key.
		/// </summary>
		readonly HashMap<Str, GameObjectDescriptor> myRoles = new HashMap<Str, GameObjectDescriptor>(true, "GameObjectDescriptorManager.myRoles");
		readonly HashMap<Str, GameObjectDescriptor> myBindings = new HashMap<Str, GameObjectDescriptor>(true, "GameObjectDescriptorManager.myBindings");
		readonly HashMap<Str, EntityFabric> myFabrics = new HashMap<Str, EntityFabric>(true, "GameObjectDescriptorManager.myFabrics");
		readonly HashMap<Str, EntityFunction> myRoleTypeHandlers = new HashMap<Str, EntityFunction>(true, "GameObjectDescriptorManager.myRoleTypeHandlers");
		/// <summary>
		/// Role name to entity list, maintained by _addRole and _removeRole; getEntitiesWithRole
		/// inserts an empty list on a miss.
		/// </summary>
		readonly HashMap<Str, List<Entity>> myEntityRoles = new HashMap<Str, List<Entity>>(true, "GameObjectDescriptorManager.myEntityRoles");

		readonly HashMap<Str, CraftRecipe> myCraftRecipesByName = new HashMap<Str, CraftRecipe>(true, "GameObjectDescriptorManager.myCraftRecipesByName");
		readonly List<CraftRecipe> myCraftRecipes = new List<CraftRecipe>();

		readonly HashMap<Str, GameObjectDescriptorData> myGameObjectDescriptorData = new HashMap<Str, GameObjectDescriptorData>(true,
			"GameObjectDescriptorManager.myGameObjectDescriptorData");

		public delegate Entity EntityFabric(int layer);
		public delegate void EntityFunction(Entity entity, Str role);
		public delegate void DelegateBindingHook(Entity entity);

		/// <summary>
		/// Empty or null parts are skipped together with their separator, e.g. ("A", "idle", "B")
		/// gives "A#idle$B", ("A", null, "B") gives "A$B" and ("A", "", "") gives "A".
		/// </summary>
		public static Str createBindingKey(string name, string sequenceName, string objName) {
			string result = name;
			if (!string.IsNullOrEmpty(sequenceName)) {
				result += "#" + sequenceName;
			}
			if (!string.IsNullOrEmpty(objName)) {
				result += "$" + objName;
			}
			return Str.create(result);
		}

		/// <summary>
		/// unbind always runs first, so isBind=false only detaches the feature and isBind=true
		/// re-attaches it from a detached state; it does nothing if the entity has no descriptor
		/// component or the descriptor lacks the feature.
		/// </summary>
		public static void bindFeature(Entity entity, Str featureName, bool isBind = true) {
			var agent = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
			if (agent != null) {
				var feature = agent.GetGameObjectDescriptor().getFeature(featureName);
				if (feature != null) {
					feature.unbind(entity);
					if (isBind) {
						feature.bind(entity);
					}
				}
			}
		}

		public void registerRoleFabric(Str role, EntityFabric fabric) {
			myFabrics.Put(role, fabric);
		}

		public void registerRoleTypeHandler(Str roleType, EntityFunction handler) {
			myRoleTypeHandlers.Put(roleType, handler);
		}

		/// <summary>
		/// With safe=true a missing handler is logged and replaced by the worker handler; that
		/// lookup passes safe=false so it cannot recurse, and the result may still be null. With
		/// safe=false a missing handler simply returns null.
		/// </summary>
		public EntityFunction getRoleTypeHandler(Str roleType, bool safe = true) {
			var handler = myRoleTypeHandlers[roleType];
			if (safe && handler == null) {
				App.Logger log = App.GameContext.GetLogger(App.LogLevel.error);
				if (log != null)
					log.Log("red", "roleTypeHandler for roleType: " + roleType + "is missing, defaulting for worker");
				handler = App.GameContext.gameObjectDescriptorManager.getRoleTypeHandler(SystemStrings.str_worker, false);
				if (handler == null) {
					App.GameContext.GetLogger(App.LogLevel.error)?.Log("red", "worker roleTypeHandler is missing");
				}
			}
			return handler;
		}

		public void registerDescriptor(GameObjectDescriptor gameObjectDescriptor) {
			myRoles.Put(gameObjectDescriptor.getRole(), gameObjectDescriptor);
			myBindings.Put(gameObjectDescriptor.getBindingKey(), gameObjectDescriptor);
		}

		/// <summary>
		/// Never returns null: an unregistered role yields GameObjectDescriptor.emptyDescriptor.
		/// </summary>
		public GameObjectDescriptor getDescriptor(Str role) {
			GameObjectDescriptor result = myRoles[role];
			if (result == null) result = GameObjectDescriptor.emptyDescriptor;
			return result;
		}

		public void resetCraftRecipes() {
			myCraftRecipes.Clear();
			myCraftRecipesByName.Clear();
		}

		/// <summary>
		/// The recipe is unserialized, then appended to the list and indexed by its name, so the
		/// list keeps every registered recipe even when several share a name.
		/// </summary>
		public void registerCraftDescriptor(JsonSerializer jsonCraft) {
			CraftRecipe item = new CraftRecipe();
			item.unSerialize(jsonCraft);
			Str craftName = item.getName();
			myCraftRecipes.Add(item);
			myCraftRecipesByName.Put(craftName, item);
			item.getType();
		}

		/// <summary>
		/// Returns the internal list itself, so callers that modify it change the registry.
		/// </summary>
		public List<CraftRecipe> getCraftRecipes() {
			return myCraftRecipes;
		}

		public CraftRecipe getCraftRecipeByName(Str recipeName) {
			return myCraftRecipesByName[recipeName];
		}

		/// <summary>
		/// A registered factory for the role takes precedence over the descriptor's animator; only
		/// the non-factory path sets the blackboard name. With neither a factory nor a descriptor,
		/// an error entity labelled with the role is created and the empty descriptor is used.
		/// </summary>
		public Entity createAndBindEntity(Str role, int layer, bool bind = true) {
			LevelObject levelObject = LevelObject.getLevelObject(); levelObject.temporaryResetLevelScale();
			GameObjectDescriptor descriptor = myRoles[role];
			Entity entityBase;
			EntityFabric fabric = myFabrics[role];
			if (fabric != null) {
				entityBase = fabric.Invoke(layer);
				if (descriptor == null) descriptor = GameObjectDescriptor.emptyDescriptor;
			} else {
				if (descriptor == null) {
					App.Logger dlog = App.GameContext.GetLogger(App.LogLevel.debug);
					if (dlog != null)
						dlog.Log("Cannot find gameDescriptor for role = " + role);
					entityBase = MeshAnimator.createErrorEntityWithText(role);
					descriptor = GameObjectDescriptor.emptyDescriptor;
				} else {
					entityBase = EntityUtils.createEntityForAnimator(descriptor.getName(), layer, null, null, SequenceSwitchType.Normal);
				}
				entityBase.getComponent<BlackboardComponent>(BlackboardComponent.index).SetNameComponentData(descriptor.getObjName());
			}
			// Passing safe=false means a missing role-type handler is skipped here instead of
			// falling back to the worker handler.
			EntityFunction roleTypeHandler = getRoleTypeHandler(descriptor.getRoleType(), false);
			if (roleTypeHandler != null) {
				roleTypeHandler(entityBase, role);
			}
			entityBase.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator().setSequence(descriptor.getSequence(), SequenceSwitchType.New);
			entityBase.getUsedComponents();
			EntityTransform transformHolder = entityBase.getComponent<EntityTransform>(EntityTransform.index);
			levelObject.addChild(transformHolder.GetBaseObject(), Vector3.zero, false);
			// Binding runs after the sequence and blackboard name are set, because bindEntity's
			// lookup via getGameObjectDescriptor(entity) reads the animator's current sequence and
			// the blackboard name.
			if (bind) bindEntity(entityBase);
			levelObject.restoreLevelScaleAfterTemporaryReset();
			return entityBase;
		}

		public GameObjectDescriptor getGameObjectDescriptor(Str bindingKey) {
			return myBindings[bindingKey];
		}

		/// <summary>
		/// Element 0 of the chain gives the binding key and the index into that descriptor's
		/// getAllFeatures; each later element i descends one level through getSubFeature(chain, i).
		/// An unregistered binding key throws GameDataException.
		/// </summary>
		public FeatureBase getGameObjectDescriptorByBindingKeyChain(FeatureBindKeyChain featureBindKeyChain) {
			FeatureBindKey key = featureBindKeyChain.get(0);
			GameObjectDescriptor gameObjectDescriptor = App.GameContext.gameObjectDescriptorManager.getGameObjectDescriptor(key.BindKey);
			if (gameObjectDescriptor == null) {
				throw new Animation2.GameDataException("Cannot find GameObjectDescriptor for featureBindKey.BindKey = " + key.BindKey);
			}
			FeatureBase featureResult = gameObjectDescriptor.getAllFeatures()[key.Index];
			for (int i = 1; i < featureBindKeyChain.Count; i++) {
				featureResult = featureResult.getSubFeature(featureBindKeyChain, i);
			}
			return featureResult;
		}

		/// <summary>
		/// Throws GameLoadException for a dead entity or one without a
		/// GameObjectDescriptorComponent.
		/// </summary>
		public void bindEntity(Entity entity, Str targetSignature = null) {
			if (!entity.isAlive()) {
				throw new Animation2.GameLoadException("Attempt to bind not alive entity: " + entity.getId());
			}
			GameObjectDescriptorComponent agent = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
			if (agent == null) {
				string cause = "Attempt to bind entity: " + entity.getId();
				BlackboardComponent blackboard = entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
				if (blackboard != null) {
					cause += " object name = " + blackboard.GetName();
				}
				throw new Animation2.GameLoadException(cause);
			}
			GameObjectDescriptor gameObjectDescriptor = agent.GetGameObjectDescriptor();
			// Normal path: the descriptor is resolved anew from the signature, then from the
			// entity's animator data, then the empty descriptor, and the previously held
			// descriptor is unbound before the new one is stored.
			if (!agent.wasLoadedFromSnapshot) {
				gameObjectDescriptor = null;
				if (targetSignature != null && targetSignature != Str.Empty) {
					gameObjectDescriptor = getGameObjectDescriptorBySignature(targetSignature);
				}
				if (gameObjectDescriptor == null) {
					gameObjectDescriptor = getGameObjectDescriptor(entity);
				}
				if (gameObjectDescriptor == null) {
					gameObjectDescriptor = GameObjectDescriptor.emptyDescriptor;
				}
				agent.GetGameObjectDescriptor().unbind(entity);
				agent.SetGameObjectDescriptor(gameObjectDescriptor);
			} else {
				if (gameObjectDescriptor == null) {
					App.GameContext.GetLogger(App.LogLevel.debug)?.Log("Cannot find gameDescriptor for entity = " + entity.getEntity());
					gameObjectDescriptor = GameObjectDescriptor.emptyDescriptor;
				}
				// Snapshot path: the stored descriptor is kept and the flag is cleared so later
				// calls take the normal path; if the component is not marked bound, it returns
				// without binding or firing the event.
				agent.wasLoadedFromSnapshot = false;
				if (!agent.IsBinded()) return;
			}
			gameObjectDescriptor.bind(entity);
			if (entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index) != null && gameObjectDescriptor.getRoleType().String == "building") {
				addCorrectBuildingBlock(entity, gameObjectDescriptor.getName());
			}
			App.GameContext.eventRouter.fireEvent<EntityBindEvent>(new EntityBindEvent(entity, true, targetSignature));
		}

		/// <summary>
		/// Finds the first building whose myIconName equals the descriptor name. It adds a building
		/// block part and perimeter only when the animator has none yet, so repeated binds do not
		/// add a second block, and decor buildings get isDecor=true.
		/// </summary>
		void addCorrectBuildingBlock(Entity entity, Str name) {
			MeshAnimator meshAnimator = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
			List<BuildingData> allBuildings = App.GameContext.GetBootManager().getGameDataModel().getAllBuildingData();
			BuildingData foundBuilding = null;
			for (int i = 0; i < allBuildings.Count; i++) {
				if (allBuildings[i].myIconName == name) {
					foundBuilding = allBuildings[i];
					break;
				}
			}
			if (foundBuilding != null) {
				bool isDecor = foundBuilding.myBuildingType == BuildingType.decor;
				if (meshAnimator.getPartByType(PartTypeEnum.buildingBlock, false) == null) {
					BuildingCreationManager.addBuildingBlockPart(meshAnimator, isDecor);
					BuildingCreationManager.createCorrectPerimeterForEntity(entity);
				}
			}
		}

		/// <summary>
		/// Returns null for entities without a mesh animator; otherwise it uses the animator name,
		/// the current sequence name and the blackboard object name.
		/// </summary>
		public GameObjectDescriptor getGameObjectDescriptor(Entity entity) {
			MeshAnimatorComponent animator = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
			if (animator == null) return null;
			BlackboardComponent blackboard = entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
			return getGameObjectDescriptor(animator.GetMeshAnimator().getName(), animator.GetMeshAnimator().getCurrentSequenceName(true), blackboard.GetName());
		} 

		public GameObjectDescriptor getGameObjectDescriptorBySignature(Str targetSignature) {
			return myBindings[targetSignature];
		}

		/// <summary>
		/// Tries "name#sequence$objName", then "name#sequence", then the bare name; e.g. A/idle/B
		/// checks "A#idle$B", "A#idle", "A". Unlike createBindingKey, both separators are always
		/// inserted, so a key registered as "A$B" is never matched here.
		/// </summary>
		public GameObjectDescriptor getGameObjectDescriptor(Str name, Str sequence, Str ObjName) {
			string descriptorSignature = name.String + "#" + sequence + "$" + ObjName;
			string descriptorSignatureWithoutName = name.String + "#" + sequence;
			GameObjectDescriptor result = myBindings[Str.create(descriptorSignature)]; 
			if (result == null) {
				result = myBindings[Str.create(descriptorSignatureWithoutName)];
				if (result == null) {
					result = myBindings[name];
					if (result == null) {
						return null;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The list is created on first use and duplicates are not checked, so adding the same
		/// entity twice stores it twice, while List.Remove in _removeRole drops only one
		/// occurrence.
		/// </summary>
		public void _addRole(Str role, Entity entity) {
			List<Entity> roleEntities = myEntityRoles[role];
			if (roleEntities == null) {
				roleEntities = new List<Entity>();
				myEntityRoles.Put(role, roleEntities);
			}
			// Stores the result of getEntity() on the entity rather than the passed reference; _removeRole
			// removes by the same call so the two stay matched.
			roleEntities.Add(entity.getEntity());
		}

		public void _removeRole(Str role, Core.Entity entity) {
			List<Entity> roleEntities = myEntityRoles[role];
			if (roleEntities != null) {
				roleEntities.Remove(entity.getEntity());
			}
		}

		public void removeAllRoles() {
			myEntityRoles.Clear();
		}

		/// <summary>
		/// Never returns null: an unknown role gets a new empty list stored in the map, and the
		/// caller receives the live list.
		/// </summary>
		public List<Entity> getEntitiesWithRole(Str role) {
			List<Entity> result = myEntityRoles[role];
			if (result == null) {
				result = new List<Entity>();
				myEntityRoles.Put(role, result);
			}
			return result;
		}

		public GameObjectDescriptorData getGameObjectDescriptorData(Str bindingKey) {
			return myGameObjectDescriptorData[bindingKey];
		}

		/// <summary>
		/// Tests the entity reference as passed against the stored list; a role never added gives
		/// false.
		/// </summary>
		public bool isEntityBindedToRole(Str role, Entity entity) {
			List<Entity> roleEntities = myEntityRoles[role];
			return roleEntities != null && roleEntities.Contains(entity);
		}

		/// <summary>
		/// The name is written before rebinding so bindEntity's object-name lookup sees it;
		/// ChangeObjNameEvent is fired after the bind's EntityBindEvent.
		/// </summary>
		public static void changeObjName(Entity entity, Str name) {
			BlackboardComponent blackboard = entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
			blackboard.SetNameComponentData(name);
			App.GameContext.gameObjectDescriptorManager.bindEntity(entity);
			App.GameContext.eventRouter.fireEvent<ChangeObjNameEvent>(new ChangeObjNameEvent(entity, name));
		}
	}

	/// <summary>
	/// Holds an Indicator value; instances are looked up per binding key through
	/// getGameObjectDescriptorData.
	/// </summary>
	public class GameObjectDescriptorData {
		public Str Indicator { get; set; }
	}
}
