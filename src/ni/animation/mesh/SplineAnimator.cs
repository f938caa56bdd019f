/*
 * Animates a set of textured quads, one for each entry in "images", moving them between key points
 * read from JSON. unSerialize reads the total time, takes a pooled mesh, and gives the animator's
 * holder an HSBA material with the atlas texture. It then builds a SplineFrame child for each
 * image, recursing so that nested "images" become children of their frame, and pushes the shared
 * shading to every frame. Each update advances a clock, wraps it to a 0–1 phase of the total time,
 * and lets every frame interpolate position, alpha, scale and rotation. The collider mesh is
 * rebuilt by combining all frame meshes, and meshes go back to MeshUtils on destroy.
 */
using App;
using Collections;
using Components;
using Core;
using ni.game.based;
using ni.game.logic;
using ni.serialization;
using ni.utils.colliders;
using ni.utils.material;
using ni.utils.mesh;
using ni.utils.str;
using UnityEngine;
using Vector4 = UnityEngine.Vector4;
using Entity = Core.Entity;

namespace ni.animation.mesh {
	public class SplineRendererHolder : RendererHolder {
		private readonly SplineAnimator mySplineAnimator;

		public SplineRendererHolder(MeshRenderer renderer, SplineAnimator splineAnimator) : base(renderer, splineAnimator.TransformDataComponent, () => true) {
			mySplineAnimator = splineAnimator;
		}

		/// <summary>
		/// The animator's own holder only carries the material and texture that the frames copy. It
		/// is switched off after each shader update, which leaves drawing to the frames' holders.
		/// </summary>
		public override void _updateShader() {
			mySplineAnimator.updateShader();
			mySplineAnimator.rendererHolder.Enabled = false;
		}
	}

	public class SplineAnimator : BaseObject {
		private float myTotalTime, myCurrentTime;
		private Mesh myMesh;
		/// <summary>
		/// Flat list of every frame, nested ones included. Children are appended before their
		/// parent: image A with child B gives [B, A].
		/// </summary>
		private readonly ItemList<SplineFrame> myFrames = new ItemList<SplineFrame>(8);

		public SplineAnimator() {
			myNeedInternalLayout = false;
		}

		protected override void onConstructorCompleted(Entity thisEntity) {
			thisEntity.add(GameContext.entityEngine.getComponentKey<SplineAnimatorComponent>()).splineAnimator = this;
			// The holder is created here so it exists before unSerialize allocates its material
			// and texture.
			rendererHolder = new SplineRendererHolder(_sys_getViewObject().GetOrAddComponent<MeshRenderer>(), this);
			thisEntity.getComponentAt<RendererComponent>(RendererComponent.index).baseObject = this;
		}

		/// <summary>
		/// Each frame's holder is on only while the animator is both enabled and visible.
		/// </summary>
		protected override void _sys_setEnabled() {
			for (int i = 0; i < myFrames.Count(); i++) {
				myFrames.Get(i).rendererHolder.Enabled = isEnabled() && Visible;
			}
		}

		public override Str getAnimatorType() {
			return SystemStrings.str_splineAnimator;
		}

		public override void unSerialize(JsonSerializer serializer) {
			setName(serializer.getStr("name"));

			//create mesh
			myTotalTime = serializer.getFloat("t", 0f);
			// The mesh comes from the MeshUtils pool and is returned in onDestroyEvent. It
			// receives the combined frame geometry.
			myMesh = MeshUtils.getMesh();
			myMesh.name = myName.String;
			
			name = "SA: " + myName;
			var atlas = serializer.getStr("atlas");
			var atlasT = GameContext.resourceManager.Load<Texture>(atlas);
			rendererHolder.allocMaterial("splineAnimator", MaterialUtils.shaderHSBA);
			rendererHolder.setTexture(atlasT.Asset());
			//create frames
			processFrames(this, serializer);
			// Runs after processFrames so every frame receives the material, texture and colour
			// values.
			updateShader();
		}

		public override BaseCollider getCollider() {
			// The combined mesh is rebuilt on every call. The MeshCollider and MeshFilter are
			// added only once, when the collider is first created.
			calculateFrameAABB();

			if (myCollider == null) {
				var meshCollider = _sys_getViewObject().GetOrAddComponent<MeshCollider>();
				meshCollider.cookingOptions = MeshColliderCookingOptions.None;
				_sys_getViewObject().AddComponent<MeshFilter>().mesh = myMesh;
				meshCollider.sharedMesh = myMesh;
				myCollider = new BaseCollider(this, meshCollider);
			}

			return myCollider;
		}

		/// <summary>
		/// A hit counts when any frame's holder passes its alpha test.
		/// </summary>
		public override bool testAlphaForHit(RaycastHit hit) {
			for (int i = 0; i < myFrames.Count(); i++) {
				if (myFrames.Get(i).rendererHolder.testAlphaForHit(hit))
					return true;
			}
			return false;
		}

		public override void updateCollider() {
			// Clearing sharedMesh before assigning it again makes the collider pick up the mesh
			// that getCollider has just rebuilt.
			if (getCollider() != null && !isComposite()) {
				((MeshCollider)myCollider.getPhysicCollider()).sharedMesh = null;
				((MeshCollider)myCollider.getPhysicCollider()).sharedMesh = myMesh;
			}
		}

		private void processFrames(BaseObject parent, JsonSerializer serializer) {
			var framesArray = serializer.getJsonSerializerArray("images");
			if (framesArray == null) {
				return;
			}

			for (int i = 0; i < framesArray.size(); i++) {
				var frameData = framesArray.getItem(i);
				// Each frame is parented at zero offset. Its real position comes from its first
				// key point in createFrame.
				var splineFrame = createObject<SplineFrame>(null);
				parent.addChild(splineFrame, Vector3.zero, false);
				splineFrame.createFrame(frameData, rendererHolder, this);
				processFrames(splineFrame, frameData);
				myFrames.Insert(myFrames.Count(), splineFrame);
			}
		}

		/// <summary>
		/// Moves the animator to the world origin while the frame matrices are taken, so the
		/// combined mesh does not include its world position, then restores it. Its rotation and
		/// scale still apply. The returned box starts as a zero-size box at the origin and grows by
		/// each frame's local mesh bounds, so a single frame spanning x 1 to 2 yields x 0 to 2.
		/// </summary>
		public override Bounds calculateFrameAABB() {
			var position = _sys_transform.position;
			_sys_transform.position = Vector3.zero;
			var combine = new CombineInstance[myFrames.Count()];
			Bounds aabb = new Bounds(Vector3.zero, Vector3.zero);
			for (int i = 0; i < myFrames.Count(); i++) {
				aabb.Encapsulate(myFrames.Get(i).recalculateBounds());
                combine[i].mesh = myFrames.Get(i).getMesh();
                combine[i].transform = myFrames.Get(i).transform.localToWorldMatrix;
			}
			myMesh.Clear();
			myMesh.CombineMeshes(combine);
			
			_sys_transform.position = position;
			return aabb;			
		}
		
		/// <summary>
		/// Every frame gets its own HSBA material carrying the animator's texture, HSBA and RGBT.
		/// This is rerun whenever the animator's shading changes.
		/// </summary>
		public override void updateShader() {
			for (int i = 0; i < myFrames.Count(); i++) {
				myFrames.Get(i).rendererHolder.allocMaterial("test", MaterialUtils.shaderHSBA);
				myFrames.Get(i).rendererHolder.setTexture(rendererHolder.getTexture());
				myFrames.Get(i).HSBA = HSBA;
				myFrames.Get(i).RGBT = RGBT;
				myFrames.Get(i).updateShader();
			}
		}

		public override void update(float deltaTime, float gameplayDeltaTime) {
			if (!DeltaTimeUpdaterComponent.IsUpdateEnabled())
				return;

			if (DeltaTimeUpdaterComponent.GameplayTime()) {
				myCurrentTime += gameplayDeltaTime;
			}
			else {
				myCurrentTime += deltaTime;
			}

			for (int i = 0; i < myFrames.Count(); i++) {
				// The phase is the elapsed time wrapped by the total time. With a total of 2 and a
				// clock of 5, 5 % 2 = 1, giving 0.5. A total of 0, which is the default when "t"
				// is missing, makes the phase NaN.
				myFrames.Get(i).update(myCurrentTime % myTotalTime / myTotalTime, HSBA);
			}
		}


		protected override void onDestroyEvent() {
			MeshUtils.freeMesh(myMesh);
			base.onDestroyEvent();
		}

		/// <summary>
		/// One pose sample. Its time uses the same 0–1 phase units that SplineFrame.update
		/// receives.
		/// </summary>
		private class KeyPoint {
			public float time;
			public float x, y;
			public float angle;
			public float alpha;
			public float scaleX, scaleY;
			public Transform myTransform;
		}

		public class SplineFrame : BaseObject {
			private Mesh myMesh;

			private Frame myFrame;
			private KeyPoint[] myKeyPoints;
			public Frame getFrame() { return myFrame; }

			protected override void onDestroyEvent() {
				MeshUtils.freeMesh(myMesh);
			}

			/// <summary>
			/// Expects a "points" array with at least one entry, because the first point supplies
			/// the starting x and y. Missing alpha and scale values read as 1, and all other values
			/// read as 0.
			/// </summary>
			public void createFrame(JsonSerializer frameData, RendererHolder material, SplineAnimator splineAnimator) {
				var pointsDataArray = frameData.getJsonSerializerArray("points");
				myKeyPoints = new KeyPoint[pointsDataArray.size()];
				
				for (int i = 0; i < pointsDataArray.size(); i++) {
					var pointData = pointsDataArray.getItem(i);
					var keyPoint = new KeyPoint();
					keyPoint.time = pointData.getFloat("t", 0f);
					keyPoint.x = pointData.getFloat("x", 0f);
					keyPoint.y = pointData.getFloat("y", 0f);
					keyPoint.angle = pointData.getFloat("r", 0f);
					keyPoint.alpha = pointData.getFloat("a", 1f);
					keyPoint.scaleX = pointData.getFloat("sX", 1f);
					keyPoint.scaleY = pointData.getFloat("sY", 1f);
					keyPoint.myTransform = transform;
					myKeyPoints[i] = keyPoint;
				}
				var x = myKeyPoints[0].x;
				var y = myKeyPoints[0].y;
				//mesh
				const int rectsCount = 1;
				// One quad: 4 vertices and 6 indices, forming triangles (0,1,2) and (0,2,3).
				int facesCount = rectsCount * 6;
				int verticesCount = rectsCount * 4;
				var vertices = new Vector3[verticesCount];
				var normals = new Vector3[verticesCount];
				var uv = new Vector2[verticesCount];
				var faces = new int[facesCount];
				faces[0] = 0;
				faces[1] = 1;
				faces[2] = 2;
				faces[3] = 0;
				faces[4] = 2;
				faces[5] = 3;
				myMesh = MeshUtils.getMesh();
				myMesh.name = "SplineFrame: " + splineAnimator.getName().String;
				// Clearing before assigning keeps the new triangles from being checked against an
				// older vertex count.
				myMesh.Clear();
				myMesh.vertices = vertices;
				myMesh.triangles = faces;
				myMesh.normals = normals;
				myMesh.uv = uv;
				
				_sys_getViewObject().AddComponent<MeshFilter>().mesh = myMesh;
				rendererHolder = new RendererHolder(_sys_getViewObject().AddComponent<MeshRenderer>(), TransformDataComponent, () => true);
				// Copies the animator holder's material setup into this frame's new holder.
				rendererHolder._sys_copyFrom(material);

				//frame
				myFrame = new Frame();
				myFrame.myPivot = new Vector2(frameData.getFloat("px", 0f), frameData.getFloat("py", 0f));
				myFrame.mySize = new Vector2(frameData.getFloat("w", 0f), frameData.getFloat("h", 0f));
				myFrame.myUV = new Vector2(frameData.getFloat("u", 0f), frameData.getFloat("v", 0f));
				myFrame.myUVSize = new Vector2(frameData.getFloat("cu", 0f), frameData.getFloat("cv", 0f));
				// Overwrites the zeroed placeholder vertices and uvs set above with the real quad.
				_prepareFrameData(myFrame);
				myMesh.vertices = myFrame.vertices;
				myMesh.uv = myFrame.uv;

				//own properties
				var order = splineAnimator._sys_transform.position.z - 0.0001f * frameData.getFloat("order", 0f);
				_sys_transform.localPosition = new Vector3(x, y, 0);
				_sys_transform.SetZ(order);
				TransformDataComponent.SetPosition( _sys_transform.localPosition);
			}

			/// <summary>
			/// Builds the quad so the pivot sits at the local origin. A pivot of (10, 5) and a size
			/// of (20, 30) give corners (-10,-5), (-10,25), (10,25), (10,-5). The uv corners follow
			/// the same order across the rectangle from myUV spanning myUVSize.
			/// </summary>
			private void _prepareFrameData(Frame frame) {
				var px = -frame.myPivot.x;
				var py = -frame.myPivot.y;
				var w = frame.mySize.x;
				var h = frame.mySize.y;
				frame.vertices[0] = new Vector3(px, py, 0);
				frame.vertices[1] = new Vector3(px, py + h, 0);
				frame.vertices[2] = new Vector3(px + w, py + h, 0);
				frame.vertices[3] = new Vector3(px + w, py, 0);
				frame.uv[0] = new Vector2(frame.myUV.x, frame.myUV.y);
				frame.uv[1] = new Vector2(frame.myUV.x, frame.myUV.y + frame.myUVSize.y);
				frame.uv[2] = new Vector2(frame.myUV.x + frame.myUVSize.x, frame.myUV.y + frame.myUVSize.y);
				frame.uv[3] = new Vector2(frame.myUV.x + frame.myUVSize.x, frame.myUV.y);
			}

			public Mesh getMesh() {
				return myMesh;
			}

			/// <summary>
			/// Returns the bounds in the mesh's own local space, before any transform.
			/// </summary>
			public Bounds recalculateBounds() {
				myMesh.RecalculateBounds();
				return myMesh.bounds;
			}

			public void update(float splineTime, Vector4 currentHSBA) {
				// Finds the first keypoint after index 0 whose time is later than splineTime,
				// falling back to the last one. With fewer than two keypoints the pose stays as it
				// is, and equal times in a and b divide by zero.
				if (myKeyPoints.Length < 2)
					return;
				int firstKeyIndex = myKeyPoints.Length - 1;
				for (int i = 1; i < myKeyPoints.Length; i++) {
					if (myKeyPoints[i].time > splineTime) {
						firstKeyIndex = i;
						break;
					}
				}

				var a = myKeyPoints[firstKeyIndex - 1];
				var b = myKeyPoints[firstKeyIndex]; //first > spineTime
				// Example: with a at time 0.2, b at time 0.6 and a phase of 0.3, time is 0.25, so
				// x moving from 0 to 8 becomes 2. Past b's time or before a's time, Mathf.Lerp
				// clamps to b or to a.
				var time = (splineTime - a.time) / (b.time - a.time);

				// Each channel is written only when its two key points differ, so unchanged
				// channels leave the transform alone.
				var posChanged = false;
				var newX = a.x;
				if (a.x != b.x) {
					newX = Mathf.Lerp(a.x, b.x, time);
					posChanged = true;
				}

				var newY = a.y;
				if (a.y != b.y) {
					newY = Mathf.Lerp(a.y, b.y, time);
					posChanged = true;
				}

				if (posChanged) {
					transform.localPosition = new Vector3(newX, newY, transform.localPosition.z);
				}

				if (a.alpha != b.alpha) {
					var newAlpha = Mathf.Lerp(a.alpha, b.alpha, time);
					var newHSBA = HSBA;
					// The interpolated alpha is multiplied by the animator's alpha, and the shader
					// is refreshed only when alpha changes.
					newHSBA.w = newAlpha * currentHSBA.w;
					HSBA = newHSBA;
					updateShader();
				}

				var scaleChanged = false;
				var newScaleX = a.scaleX;
				if (a.scaleX != b.scaleX) {
					newScaleX = Mathf.Lerp(a.scaleX, b.scaleX, time);
					scaleChanged = true;
				}

				var newScaleY = a.scaleY;
				if (a.scaleY != b.scaleY) {
					newScaleY = Mathf.Lerp(a.scaleY, b.scaleY, time);
					scaleChanged = true;
				}

				if (scaleChanged) {
					transform.localScale = new Vector3(newScaleX, newScaleY, transform.localScale.z);
				}

				if (a.angle != b.angle) {
					// Degrees are interpolated directly, with no wrap-around, so going from 350 to
					// 10 passes through 180.
					var newAngle = Mathf.Lerp(a.angle, b.angle, time);
					var localEulerAngles = transform.localEulerAngles;
					transform.localEulerAngles = new Vector3(localEulerAngles.x, localEulerAngles.y, newAngle);
				}
			}
		}
	}
}
