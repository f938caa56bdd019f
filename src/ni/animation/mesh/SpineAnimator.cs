/*
 * Plays a Spine skeleton inside a game object. unSerialize loads an atlas, its material, a texture
 * and the skeleton JSON through the resource manager, builds runtime Spine assets, and spawns a
 * SkeletonAnimation looping "animation" as a child of this object. SpineRendererHolder sends
 * shader updates to the animator and then switches the animator's holder off. The collider and the
 * alpha hit test use components of the spawned skeleton object. update only adds up elapsed time,
 * using gameplay time or regular time depending on DeltaTimeUpdaterComponent.
 */
using System;
using App;
using Components;
using Core;
using ni.game.based;
using ni.game.logic;
using ni.serialization;
using ni.utils.colliders;
using ni.utils.material;
using ni.utils.str;
using Spine;
using Spine.Unity;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.animation.mesh {
	public class SpineRendererHolder : RendererHolder {
		private readonly SpineAnimator mySpineAnimator;

		/// <summary>
		/// The visibility predicate passed to the base holder always returns true.
		/// </summary>
		public SpineRendererHolder(MeshRenderer renderer, SpineAnimator spineAnimator) : base(renderer, spineAnimator.TransformDataComponent, () => true) {
			mySpineAnimator = spineAnimator;
		}

		public override void _updateShader() {
			mySpineAnimator.updateShader();
			mySpineAnimator.rendererHolder.Enabled = false;
		}
	}

	public class SpineAnimator : BaseObject {
		private float myTotalTime, myCurrentTime;
		private TextAsset skeletonJson, atlasText;
		private Texture2D[] textures;
		private Material materialPropertySource;
		private SkeletonAnimation runtimeSkeletonAnimation;
		
		public SpineAnimator() {
			myNeedInternalLayout = false;
		}

		protected override void onConstructorCompleted(Entity thisEntity) {
			// Adds a SpineAnimatorComponent to the entity that points back at this animator.
			thisEntity.add(GameContext.entityEngine.getComponentKey<SpineAnimatorComponent>()).spineAnimator = this;
		}

		public override Str getAnimatorType() {
			return SystemStrings.str_spineAnimator;
		}

		public override void unSerialize(JsonSerializer serializer) {
			setName(serializer.getStr("name"));
			
			//try get prototype
			if (!Str.isNullOrEmpty(serializer.getStr("class")) && !Str.isNullOrEmpty(myName) && AnimatorRegistry.getJson(myName) is { } json) {
				unSerialize(json);
				base._unSerializeImpl(serializer);
				return;
			}

			myTotalTime = serializer.getFloat("t", 0f);
			
			name = "SA: " + myName;
			var atlas = serializer.getStr("atlas");
			// Every resource name comes from the atlas name. For atlas "hero" it loads
			// "hero.atlas" as text, "hero_Material" as the material, and "hero" both as the
			// texture and as the skeleton JSON.
			var atlasT = GameContext.resourceManager.Load<TextAsset>(Str.create(atlas.String + ".atlas"));
			atlasText = atlasT.Asset();
			var material = GameContext.resourceManager.Load<Material>(Str.create(atlas.String + "_Material"));
			materialPropertySource = material.Asset();
			var texture = GameContext.resourceManager.Load<Texture2D>(atlas);
			textures = new Texture2D[1] {
				texture.Asset()
			};
			
			var data = GameContext.resourceManager.Load<TextAsset>(atlas);
			skeletonJson = data.Asset();
			var runtimeAtlasAsset = SpineAtlasAsset.CreateRuntimeInstance(atlasText, textures, materialPropertySource, true);
			// The 0.01 scale maps skeleton units to world units, so 100 skeleton units become 1
			// unit.
			var skeletonDataAsset = SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, runtimeAtlasAsset, true, 0.01f);
			// Loads the skeleton data now, before the SkeletonAnimation object is created from it.
			skeletonDataAsset.GetSkeletonData(false);
			runtimeSkeletonAnimation = SkeletonAnimation.NewSkeletonAnimationGameObject(skeletonDataAsset);
			runtimeSkeletonAnimation.Initialize(false);
			runtimeSkeletonAnimation.Skeleton.SetSlotsToSetupPose();
			// Plays track 0 with looping on. The skeleton must contain an animation named
			// "animation".
			runtimeSkeletonAnimation.AnimationState.SetAnimation(0, "animation", true);
			runtimeSkeletonAnimation.transform.SetParent(transform);
			
			//getViewObject
			rendererHolder = new SpineRendererHolder(_sys_getViewObject().GetOrAddComponent<MeshRenderer>(), this);
			getEntity().getComponentAt<RendererComponent>(RendererComponent.index).baseObject = this;
		}

		public override BaseCollider getCollider() {
			if (myCollider == null) {
				// Created on first use from a MeshCollider on the spawned skeleton object, then
				// reused.
				myCollider = new BaseCollider(this, runtimeSkeletonAnimation.GetOrAddComponent<MeshCollider>());
			}
			return myCollider;
		}

		public override bool testAlphaForHit(RaycastHit hit) {
			var renderer = runtimeSkeletonAnimation.transform.GetComponent<Renderer>();
			return staticTestAlphaForHit(hit, renderer);
		}

		public override void updateCollider() {
			if (getCollider() != null) {
				isComposite();
			}
		}

		/// <summary>
		/// Returns the collider bounds with y mirrored and z flattened: y from 1 to 3 becomes -3 to
		/// -1. The unmirrored bounds are the ones stored through setMaxAABB.
		/// </summary>
		public override Bounds calculateMaxAABB() {
			var bounds = getCollider().Bounds;
			var b = default(Bounds);
			b.min = new Vector3(bounds.min.x, -bounds.max.y, 0);
			b.max = new Vector3(bounds.max.x, -bounds.min.y, 0);
			setMaxAABB(bounds);

			return b;
		}

		public override void updateShader() {
		}

		public override void update(float deltaTime, float gameplayDeltaTime) {
			if (!DeltaTimeUpdaterComponent.IsUpdateEnabled()) {
				return;
			}

			// In gameplay-time mode only gameplayDeltaTime is added. Otherwise deltaTime is added.
			if (DeltaTimeUpdaterComponent.GameplayTime()) {
				myCurrentTime += gameplayDeltaTime;
				return;
			}

			myCurrentTime += deltaTime;
		}

		protected override void onDestroyEvent() {
			base.onDestroyEvent();
		}
	}
}
