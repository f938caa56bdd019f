/*
 * Drives a quad-based mesh through named animation sequences loaded from JSON, and manages its
 * child parts, colliders and resizable layouts. unSerialize rebuilds everything from a registry
 * entry: child parts, bounds and slot polygons, and the sequences themselves. Those include
 * per-camera variants named "name/N" and New/In/Del/Out transition sequences linked to a main
 * sequence. setSequence resolves the camera variant, may detour through an in-animation, pushes
 * the switch to child parts and resets frame timing. update then advances CurFrameIndex against
 * CurFrameTime, running keyframe tweens for composite animators and copying frame vertices and UVs
 * into the shared myMesh. Multiline mode rebuilds a stretchable grid from myWidths/myHeights,
 * Window mode keeps fixed bounds, and FOW mode builds a dense grid whose per-vertex alpha is
 * driven by float layers.
 */
using System;
using System.Collections.Generic;
using ni.serialization;
using ni.utils.str;
using UnityEngine;
using ni.utils.calc;
using ni.game.based;
using ni.game.based.text;
using ni.ui.controls;
using ni.utils;
using ni.utils.math;
using ni.utils.mesh;
using ni.utils.color;
using ni.utils.colliders;
using ni.ui.alignment;
using ni.game.logic;
using Core;
using Components;
using App;
using App.Processing;
using Collections;
using Spots;
using UnityEngine.Rendering;
using ni.ui;
using ni.game.based.grid;
using Entity = Core.Entity;
namespace ni.animation.mesh {
/// <summary>
/// One animator owns one Mesh (myMesh) shown through the view object's MeshFilter, plus any child
/// parts in myParts; most per-frame state lives in myCurrentSequence, CurFrameIndex, CurFrameTime
/// and myVertices.
/// </summary>
public class MeshAnimator : BaseObject {
  /// <summary>
  /// Normal copies each frame's vertices and UVs into the mesh; Multiline rebuilds a cell grid in
  /// updateMesh; Window keeps fixed max bounds and does not forward sequence switches to parts; FOW
  /// uses a FOW_RESOLUTION grid with per-vertex colors.
  /// </summary>
  public enum Mode {
    Normal,
    Multiline,
    Window,
    FOW,
  }
	/// <summary>
	/// The three polygon parts are created lazily by addPartsFromBoundsRegistry, returned directly
	/// by getPartByType, and refreshed from the registry on every sequence switch.
	/// </summary>
	private PolygonPart myHotZone;
	private PolygonPart myBounds;
	private PolygonPart myBlockerBounds;
  /// <summary>
  /// The sequence actually playing: for camera-split sequences this is the variant for
  /// myCurrentCamera, while myBaseSequence is the entry stored in mySequences.
  /// </summary>
  private Sequence myCurrentSequence;
  /// <summary>
  /// mySequencesNames, mySequences and mySequencesMap are kept in step by registerSequence and
  /// _sys_addSequence, all keyed by Sequence.myIndex or name; camera variants live only inside
  /// their original's myCameras.
  /// </summary>
  protected readonly ItemList<Str> mySequencesNames = new ItemList<Str>(8);
  protected readonly ItemList<Sequence> mySequences = new ItemList<Sequence>(8);
  private readonly HashMap<Str, Sequence> mySequencesMap = new HashMap<Str, Sequence>(false, "");
  /// <summary>
  /// Index of the sequence registered under SystemStrings.str_idle0 during loading; setSequenceImpl
  /// uses it to start that sequence on a random frame the first time it plays.
  /// </summary>
  private int myIdleSequence = -1;
  private Sequence myBaseSequence;
  protected Mesh myMesh;
  private BaseObject myShadow;
  /// <summary>
  /// When false, frame counts come from the base animator part through getFramesCountFromBase
  /// instead of this animator's own data.
  /// </summary>
  private bool myIsImported;
  private int myDefaultSequence = 0;
  /// <summary>
  /// Index into Sequence.myCameras; setSequenceImpl may overwrite it when the requested camera has
  /// no variant.
  /// </summary>
  private int myCurrentCamera;
  /// <summary>
  /// The fields from here to myRGBT hold configuration read by _unSerializeImpl and applied later
  /// by applyConfig, after the sequences exist.
  /// </summary>
  private Str myResName = Str.Empty;
  private string _myName;
  private int myFrameIndex = 0;
  private bool isPlayAnimation = false;
  private bool myIsHoverable = false;
  private bool myIsBlending = false;
  private int myFps = 0;
  private int mySequence = -1;
  private Str mySequenceName = Str.Empty;
  private bool isUseTiling = false;
	private float myTilingScaleX = 1f;
	private float myTilingScaleY = 1f;
	private Vector4 myHSBA = RendererHolder.DefaultHSBA;
	private Vector4 myRGBT = RendererHolder.DefaultRGBT;
	/// <summary>
	/// Called on every sequence switch that is not redirected into an in-animation.
	/// </summary>
	private ActionHandler myChangedSequenceDelegate;
	/// <summary>
	/// Set when the JSON has a "base" key; a part whose name equals myName is then built from
	/// "baseJson" instead of the registry.
	/// </summary>
	private bool myHasBase = false;
  private Mode myMode = Mode.Normal;
  private readonly SlotsHolder mySlotsHolder = new SlotsHolder();
  /// <summary>
  /// Child parts in insertion order; sequence, camera, update, collider and enable changes are
  /// forwarded through this list.
  /// </summary>
  private readonly List<SequencePart> myParts = new List<SequencePart>();
  private List<float[]> myColorLayers;
  private Color32[] myColors;
  /// <summary>
  /// Counts sequence switches that passed the isAlive check; the value 1 marks the very first
  /// switch, which is when idle randomization happens.
  /// </summary>
  private int mySequenceChangesCount = 0;
  /// <summary>
  /// Next free slot while loading; registerSequence writes at this index and then increments it.
  /// </summary>
  private int mySequenceIndexDuringSerialization = 0;
  private bool isShadowKFsRemoved = false;
  /// <summary>
  /// Sequence to switch to once an in-animation finishes, or -1 when no in-animation is pending.
  /// </summary>
  private int myAfterInSequenceIndex = -1;
  /// <summary>
  /// Last frame handed to processKeyFrame, so one frame's keyframes run once; setSequenceImpl
  /// resets it to -1 so frame 0 of the new sequence is processed again.
  /// </summary>
  private int lastProcessedFrame = -1;
  /// <summary>
  /// Upper bound on the delta accepted by update, so after a stall the animator advances at most
  /// 0.1 s of time in one call.
  /// </summary>
  private float time100 = 0.1f;
  /// <summary>
  /// The four lists gather transition sequences while loading; unserializeSequences links each to
  /// its main sequence afterwards.
  /// </summary>
  private readonly List<Sequence> myNewSequences = new List<Sequence>();
  private readonly List<Sequence> myDelSequences = new List<Sequence>();
  private readonly List<Sequence> myInSequences = new List<Sequence>();
  private readonly List<Sequence> myOutSequences = new List<Sequence>();
  /// <summary>
  /// Working buffers for Multiline and FOW geometry; _sys_setMultilineInfo sizes them and
  /// updateMesh fills them.
  /// </summary>
  private float[] myUVX;
  private float[] myUVY;
  private int[] myTriangles;
  private Vector3[] myVertices;
  private Vector2[] myUV;
  /// <summary>
  /// Container created by getMultilineContent and resized in onApplyModifications;
  /// myContentNeeLayout makes updateContentLayout size the window around it.
  /// </summary>
  private BaseObject myContent;
  private bool myContentNeeLayout;
  // Stub mesh
  public int size_x = 3;
  /// <summary>
  /// size_x and size_y count cells, so myWidths and myHeights hold one more entry than that; entry
  /// 0 is forced to 0 by updateMesh, entries 1 and last are the fixed edges and the ones between
  /// stretch.
  /// </summary>
  public int size_y = 3;
  private float myWidth = 1.0f;
  private float myHeight = 1.0f;
  public float[] myWidths = new float[] { 0.0f, 1.04f, 0.0f, 1.04f };
  public float[] myHeights = new float[] { 0.0f, 0.6f, 0.0f, 0.6f };
  /// <summary>
  /// InputUVx/InputUVy are what serializeExtra writes, while myMultilineUVx/myMultilineUVy feed
  /// updateMesh; _sys_setMultilineUVs sets both pairs to the same arrays.
  /// </summary>
  public float[] InputUVx = new float[] { 0.0f, 0.5f, 0.5f, 1.0f };
  public float[] InputUVy = new float[] { 0.0f, 6.0f / 14.0f, 8.0f / 14.0f, 1.0f };
  private float[] myMultilineUVx = new float[] { 0.0f, 0.5f, 0.5f, 1.0f };
  private float[] myMultilineUVy = new float[] { 0.0f, 6.0f / 14.0f, 8.0f / 14.0f, 1.0f };
  /// <summary>
  /// Tiles per side of the FOW grid; the UV loop in _sys_setFOWInfo writes 251 × 251 = 63001
  /// entries for the value 250.
  /// </summary>
  private int FOW_RESOLUTION = 250;

  /// <summary>
  /// Cache of per-index camera names filled lazily by getSequenceCameraName.
  /// </summary>
  static readonly ItemList<Str> _sys_SequenceCameraNames = new ItemList<Str>(24);
  static readonly Str str_Textures_temp_spots = Str.create("Textures/utils/spots");
  private static readonly Frame[] NO_FRAMES = new Frame[0];
  /// <summary>
  /// Returns the cached Str "system_all/" + index, creating and storing it on first request so
  /// later calls with the same index get the same Str object.
  /// </summary>
  public static Str getSequenceCameraName(int index) {
    var name = _sys_SequenceCameraNames.at(index);
    if (name == null) {
      name = Str.create("system_all/" + index);
      _sys_SequenceCameraNames.put(index, name);
    }
    return name;
  }
  /// <summary>
  /// Frame count of the current sequence as set in setSequenceImpl; for animators that are
  /// composite from init it is the composite count, and _update wraps CurFrameIndex on it.
  /// </summary>
  public int SequenceFrameCount {
    get;
    set;
  }
  public int getDefaultSequence() {
    return myDefaultSequence;
  }
  public int CurFrameIndex {
    get;
    set;
  }
  /// <summary>
  /// Time left on the current frame in scaled seconds; _update counts it down and moves to the next
  /// frame when it drops below zero.
  /// </summary>
  private float CurFrameTime {
    get;
    set;
  }
  /// <summary>
  /// Scaled seconds per frame from calculateCurrentSequenceFrameTime; also the value CurFrameTime
  /// is reset to after a switch.
  /// </summary>
  public float SequenceFrameTime {
    get;
    set;
  }
  /// <summary>
  /// Attaches the MeshAnimatorComponent, creates the RendererHolder on a new MeshRenderer of the
  /// view object and links the RendererComponent back; the lambda keeps rendering off for tech part
  /// types and reads myPartType when it is evaluated, not now.
  /// </summary>
  protected override void onConstructorCompleted(Entity thisEntity) {
    thisEntity.add(GameContext.entityEngine.getComponent<MeshAnimatorComponent>()).SetMeshAnimator(this);
    rendererHolder = new RendererHolder(_sys_getViewObject().AddComponent<MeshRenderer>(), TransformDataComponent, () => !BaseObject.isTechPartType(myPartType));
    thisEntity.getComponent<RendererComponent>(RendererComponent.index).baseObject = this;
  }

  /// <summary>
  /// Builds a stub MeshAnimator; when TAnimator accepts it the stub is returned as is, otherwise a
  /// fresh TAnimator is created and the stub is added as its child, so callers get the type they
  /// asked for.
  /// </summary>
  public static TAnimator createErrorAnimator<TAnimator>(Str objectName, Type type= null)
  where TAnimator : BaseObject {
    var errorAnimator = createErrorAnimator(objectName, type);
    if (errorAnimator is TAnimator animator) {
      return animator;
    }
    var newBase = BaseObject.createObject<TAnimator>(type);
    newBase.addChild(errorAnimator);
    return newBase;
  }

  /// <summary>
  /// Wraps the stub in an entity that also shows "NO:" plus the missing name as text, gives it the
  /// common components and an empty descriptor, and turns on transform auto update.
  /// </summary>
  public static Entity createErrorEntityWithText(Str name) {
    var go = createErrorAnimator<MeshAnimator>(name);
    go.addChild(TextObjectTMPClass.build("errorText", "NO:" + name, Str.create("RedColorForPopups")));
    var entity = go.getEntity();
    EntityUtils.createEntityWithCommonComponents(entity);
    entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).SetGameObjectDescriptor(GameObjectDescriptor.emptyDescriptor);
    go.TransformDataComponent.SetAutoUpdate(true);
    return entity;
  }

  public static BaseObject createErrorAnimator(Str objectName, Type type= null) {
    var result = startObjectCreation<MeshAnimator>(type);
    setupAnimatorStub(result, objectName);
    return result;
  }

  /// <summary>
  /// Turns an animator into a placeholder: a 0.1 square mesh with the spots texture and one
  /// single-frame sequence at index 0 under SystemStrings.str_idle0, which becomes both default and
  /// idle; the time updater is disabled and stopped so it never animates.
  /// </summary>
  static void setupAnimatorStub(MeshAnimator meshAnimatorImpl,
  Str objectName) {
    meshAnimatorImpl.myMesh = ni.utils.mesh.MeshUtils.createSquareMesh(0.1f);
    meshAnimatorImpl.myName = objectName;
    var texture = GameContext.resourceManager.Load<Texture>(
      str_Textures_temp_spots);
    meshAnimatorImpl.rendererHolder.allocMaterial(
      "Error - " + objectName,
      ni.utils.material.MaterialUtils.shaderComplexTint
    );
    meshAnimatorImpl.rendererHolder.setTexture(texture.Asset());
    meshAnimatorImpl.updateShader();
    meshAnimatorImpl._sys_getViewObject().GetOrAddComponent<MeshFilter>().mesh =
      meshAnimatorImpl.myMesh;
    
    var seq = new Sequence();
    seq.myIndex = 0;
    seq.myFPS = 1.0f;
    seq.myFrames = new Frame[1];
    var frame = new Frame();
    frame.myPivot = Vector2.zero;
    frame.mySize = Vector2.one;
    // The frame takes its UVs and vertices from the square mesh, so later frame copies in setFrame
    // or _update reproduce the same square.
    frame.uv = meshAnimatorImpl.myMesh.uv;
    frame.vertices = meshAnimatorImpl.myMesh.vertices;
    meshAnimatorImpl.myVertices = frame.vertices;
    frame.myUVSize = Vector2.one;
    frame.myRotated = false;
    seq.myFrames[0] = frame;
    meshAnimatorImpl.mySequences.put(0, seq);
    meshAnimatorImpl.mySequencesNames.put(0, SystemStrings.str_idle0);
    meshAnimatorImpl.mySequencesMap.Put(SystemStrings.str_idle0, seq);
    meshAnimatorImpl.myDefaultSequence = 0;
    meshAnimatorImpl.myIdleSequence = 0;
    meshAnimatorImpl.myCurrentSequence = seq;

    meshAnimatorImpl.DeltaTimeUpdaterComponent.SetUpdateEnabled(false);
    meshAnimatorImpl.DeltaTimeUpdaterComponent.Stop(null, SequenceSwitchType.Normal);
  }

  public void setChangedSequenceDelegate(
      ActionHandler changedSequenceDelegate) {
    myChangedSequenceDelegate = changedSequenceDelegate;
  }

  public override Str getAnimatorType() {
    return SystemStrings.str_meshAnimator;
  }

  /// <summary>
  /// Надо всегда запускать после переключения последовательности
  /// </summary>
  public override Bounds calculateFrameAABB() {
		return calculateFrameAABB(true);
	}

  /// <summary>
  /// Transforms each vertex to world space and subtracts the world position, so the box is measured
  /// around the object's origin with rotation and scale already applied; z is flattened to 0. For
  /// example, a vertex at (1, 0) with scale 2 and a 90° turn contributes (0, 2).
  /// </summary>
  Bounds calculateAABBbyView() {//Вычисление для формы
    // Refreshes myMesh.bounds; the box below is built from myVertices, not from these bounds.
    this.myMesh.RecalculateBounds();
    if (myVertices.Length == 0) {
      Debug.LogError("ZERO");
    }

    float outMinX = float.MaxValue;
    float outMinY = float.MaxValue;
    float outMaxX = float.MinValue;
    float outMaxY = float.MinValue;
    var m_TRANSFORM = _sys_getViewObject().transform;
    var position = m_TRANSFORM.position;
    for (int i = 0, len = myVertices.Length; i < len; i++) {
      Vector3 conver_to_scr = m_TRANSFORM.TransformPoint(myVertices[i]) - position;

      if (outMinX > conver_to_scr.x) {
        outMinX = conver_to_scr.x;
      }
      if (outMaxX < conver_to_scr.x) {
        outMaxX = conver_to_scr.x;
      }

      if (outMinY > conver_to_scr.y) {
        outMinY = conver_to_scr.y;
      }
      if (outMaxY < conver_to_scr.y) {
        outMaxY = conver_to_scr.y;
      }
    }
    Bounds bounds = new() {
      min = new Vector3(outMinX, outMinY, 0),
      max = new Vector3(outMaxX, outMaxY, 0)};
    return bounds;
  }

  /// <summary>
  /// Only Multiline mode uses the mesh's local bounds; every other mode is measured through the
  /// view transform in calculateAABBbyView.
  /// </summary>
  public Bounds calculateFrameAABB(bool considerScale) {
    if (myMode != Mode.Multiline) {
      return calculateAABBbyView();
    }
    var scale = transform.localScale;
    var scaleX = scale.x;
    var scaleY = scale.y;
    this.myMesh.RecalculateBounds();
    Bounds bounds = this.myMesh.bounds;
    var bmin = bounds.min;
    var bmax = bounds.max;
    // With considerScale the local bounds are multiplied by localScale; a negative scale flips
    // them, so x from -1 to 2 with scale -1 becomes 1 to -2 and the swap below restores -2 to 1.
    float minX = bmin.x * ( considerScale ? scaleX : 1.0f ) ;
    float minY = bmin.y * ( considerScale ? scaleY : 1.0f ) ;
    float maxX = bmax.x * ( considerScale ? scaleX : 1.0f ) ;
    float maxY = bmax.y * ( considerScale ? scaleY : 1.0f ) ;
    if (minX > maxX) {
      var tmp = minX;
      minX = maxX;
      maxX = tmp;
    }
    if (minY > maxY) {
      var tmp = minY;
      minY = maxY;
      maxY = tmp;
    }
    bounds.min = new Vector3(minX, minY, 0);
    bounds.max = new Vector3(maxX, maxY, 0);
    return bounds;
  }

  /// <summary>
  /// FOW mode tests the vertex colors of the hit triangle: an alpha above 25 of 255 on any of its
  /// three corners counts as a hit, an empty color buffer hits everywhere, and headless runs
  /// (nogui) also report a hit.
  /// </summary>
  public override bool testAlphaForHit(RaycastHit hit) {
    if (myMode == Mode.FOW) {
      if (myColors.Length == 0) {
        return true;
      }
      // Unity triangle indices point at triples in the index buffer, so triangle n uses
      // myTriangles[3n] to myTriangles[3n+2].
      var startIndex = hit.triangleIndex * 3;
      var endIndex = startIndex + 3;
      for (var i = startIndex; i < endIndex; ++i) {
        var alphaChannel = myColors[myTriangles[i]].a;
        if (alphaChannel > 25) {
          return true;
        }
      }
      if (GameContext.nogui()) {
        return true;
      }
      return false;
    }
    // Outside FOW the renderer's own alpha test runs first, then each part's; the first part that
    // reports a hit wins.
    if (rendererHolder.testAlphaForHit(hit)) {
      return true;
    }
    for (var i = 0; i < myParts.Count; i++) {
      if (myParts[i].mySequencePart.testAlphaForHit(hit)) {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Re-applying the current sequence with Force makes setSequenceImpl pick the variant for the new
  /// camera without playing an in-animation; animator parts follow unless they opt out or are tech
  /// parts.
  /// </summary>
  public void setCameraIndex(int cameraIndex) {
    if (myCurrentCamera != cameraIndex) {
      myCurrentCamera = cameraIndex;
      setSequence(myCurrentSequence.myIndex, SequenceSwitchType.Force);
      for (var i = 0; i < myParts.Count; i++) {
        if (myParts[i].myIgnoreParentSequenceAndCameraChanges) { // typically - windows
          continue;
        }
        var curPart = myParts[i].mySequencePart as MeshAnimator;
        if (curPart != null && !isTechPartType(curPart.myPartType)) { // only animators here, not NIObjects
          curPart.setCameraIndex(cameraIndex);
        }
      }
    }
  }
  public int getCameraIndex() {
    return myCurrentCamera;
  }

  /// <summary>
  /// Reports the size of the base sequence's camera list, or 1 when the sequence is not split by
  /// camera or no sequence is set.
  /// </summary>
  public int getCamerasCount() {
    if (myBaseSequence != null) {
      var cameras = myBaseSequence.myCameras;
      if (cameras != null) {
        return cameras.size();
      }
    }
    return 1;
  }

  public Str getSequenceName(int sequenceIndex) {
    return mySequencesNames.at(sequenceIndex);
  }

  public Sequence getSequence(Str sequenceName) {
    return mySequencesMap[sequenceName];
  }

  public Sequence getSequence(int index) {
    return mySequences.at(index);
  }

  public ItemList<Sequence> getAllSequences() {
    return mySequences;
  }

  public ItemList<Str> getSequences() {
    return mySequencesNames;
  }
  
  /// <summary>
  /// An unknown name falls back to the default sequence and returns its index. The delete sequence
  /// (AnimatorRegistry.str_del) outside nogui starts the time updater, switches without
  /// in-animation checks and destroys the entity when the animation ends.
  /// </summary>
  public int setSequence(Str sequenceName,
  SequenceSwitchType sequenceSwitchType= SequenceSwitchType.Normal) {
    var sequence = mySequencesMap[sequenceName];
    if (sequence == null) {
      var defaultSequenceIndex = getDefaultSequence();
      setSequence(defaultSequenceIndex, sequenceSwitchType);
      return defaultSequenceIndex;
    }
    if (sequenceName == AnimatorRegistry.str_del && !GameContext.nogui()) {
      DeltaTimeUpdaterComponent.Play();
      setSequenceImpl(sequence.myIndex, false, SequenceSwitchType.Force);
      setEndAnimationHook(() => EntityUtils.destroyEntityAndUnblock(getEntity()));
    } else {
      setSequence(sequence.myIndex, sequenceSwitchType);
    }
    return sequence.myIndex;
  }

  /// <summary>
  /// Public switches use checkIn = true, so Normal and New switches may detour through an
  /// in-animation first.
  /// </summary>
  public void setSequence(int sequenceIndex, 
  SequenceSwitchType sequenceSwitchType= SequenceSwitchType.Normal) {
    setSequenceImpl(sequenceIndex, true, sequenceSwitchType);
  }

  /// <summary>
  /// Normal plays the out sequence, Out prefers the delete sequence and then the out sequence; when
  /// one starts, the method returns false and endOfAnimation runs only when it ends. Otherwise
  /// endOfAnimation runs now and true is returned; with no current sequence true is returned
  /// without calling it.
  /// </summary>
  public override bool _sys_stopFinalization(ActionHandler endOfAnimation, 
  SequenceSwitchType sequenceSwitchType= SequenceSwitchType.Normal) {
    if (myCurrentSequence != null) {
      switch (sequenceSwitchType) {
        case SequenceSwitchType.Normal:
          if (myCurrentSequence.outSequence != null) {
            createOutAnimation(myCurrentSequence.outSequence, endOfAnimation);
            return false;
          }
          break;
        case SequenceSwitchType.Out:
          if (myCurrentSequence.delSequence != null) {
            createOutAnimation(myCurrentSequence.delSequence, endOfAnimation);
            return false;
          }
          if (myCurrentSequence.outSequence != null) {
            createOutAnimation(myCurrentSequence.outSequence, endOfAnimation);
            return false;
          }
          break;
      }
      if (endOfAnimation != null) {
        endOfAnimation();
      }
    }
    return true;
  }

  /// <summary>
  /// Counts as having a destroy sequence only when the delete sequence spans more than one
  /// composite frame.
  /// </summary>
  public bool hasDestroySequence() {
    var delSequence = myBaseSequence.delSequence;
    return delSequence != null && delSequence.myFramesCountForComposite > 1;
  }

  /// <summary>
  /// Falls back to the sequence registered under AnimatorRegistry.str_del when the base sequence
  /// has no linked delete sequence.
  /// </summary>
  public void setDelSequence() {
    var delSequence = myBaseSequence.delSequence;
    if (delSequence == null) {
      delSequence = mySequencesMap[AnimatorRegistry.str_del];
    }
    setSequence(mySequences.indexOf(delSequence), SequenceSwitchType.Normal);
  }

  /// <summary>
  /// The hook is stored on the current sequence and processEndOfAnimationDelegate calls it every
  /// time that sequence reaches its end; it is not cleared after use.
  /// </summary>
  public void setEndAnimationHook(ActionHandler endOfAnimation) {
    myCurrentSequence.endOfAnimationHook = endOfAnimation;
  }

/// <summary>
/// Используется при отображении анимаций окон.
/// </summary>
  private void createOutAnimation(Sequence sequence, ActionHandler endOfAnimation) {
    ActionHandler ret = () => {
      if (endOfAnimation != null) {
        endOfAnimation();
      }
    };
    setSequenceImpl(sequence.myIndex, false, SequenceSwitchType.Force);
    sequence._sys_endOfAnimationDelegate = () => {
        ret();
        return false;
      };
  }
  
	public int AfterInSequenceIndex {
		get { return myAfterInSequenceIndex; }
		set { myAfterInSequenceIndex = value; }
	}
	
	/// <summary>
	/// Records the target, then arms a one-shot delegate on the in-sequence that clears
	/// AfterInSequenceIndex and switches to the target with Force, so finishing the in-animation
	/// cannot start another in-animation. An unknown in-sequence index leaves the target at -1.
	/// </summary>
	public void _sys_setup_AfterInSequence(int afterInSequenceIndex, int inSequenceIndex) {
		AfterInSequenceIndex = -1;
		var sequence = mySequences.at(inSequenceIndex);
		if (sequence != null) {
			AfterInSequenceIndex = afterInSequenceIndex;
			ActionHandler ret = () => {
				AfterInSequenceIndex = -1;
				setSequenceImpl(afterInSequenceIndex, false, SequenceSwitchType.Force);
			};
			sequence._sys_endOfAnimationDelegate = () => {
				ret();
				return false;
			};
		}
	}
	
/// <summary>
/// Используется при отображении анимаций окон.
/// </summary>
	private void createInAnimation(int afterInSequenceIndex, Sequence inNewSequence) {
		_sys_setup_AfterInSequence(afterInSequenceIndex, inNewSequence.myIndex);
		setSequenceImpl(inNewSequence.myIndex, false, SequenceSwitchType.Force);
	}

  /// <summary>
  /// Looks for the part named this animator's name plus "$base" first, then for a part with exactly
  /// this animator's name.
  /// </summary>
  public MeshAnimator? getBaseAnimator() {
    var partAnimator = getPart(Str.create(getName() + "$base")) as MeshAnimator;
    if (partAnimator == null) {
      partAnimator = getPart(getName()) as MeshAnimator;
    }
    return partAnimator;
  }

  /// <summary>
  /// Finds the sequence with the same name in the base animator, takes the variant for the current
  /// camera if it is camera-split, and returns its composite count or its frame array length;
  /// without a base animator or a match it uses this animator's own count.
  /// </summary>
  private int getFramesCountFromBase(Sequence seq) {
    var animatorBase = getBaseAnimator();
    if (animatorBase != null) {
      var sameSeq = animatorBase.getSequence(mySequencesNames.at(seq.myIndex));
      if (sameSeq != null) {
        if (sameSeq.myCameras != null) {
          sameSeq = sameSeq.myCameras.at(myCurrentCamera);
        }
        if (animatorBase.isComposite()) {
          return sameSeq.myFramesCountForComposite;
        }
        else {
          return sameSeq.myFrames.Length;
        }
      }
    }
    return getSequenceFrameCount(seq);
  }

  /// <summary>
  /// An explicit composite count wins. Otherwise a non-imported animator asks the base animator,
  /// and a sequence with more than one keyframe borrows SequenceFrameCount from the first
  /// independent part. Every remaining case yields 1.
  /// </summary>
  private int calculateSequenceFramesCountForComposite() {
    if (myCurrentSequence.myFramesCountForComposite == 0) {
      if (!myIsImported) {
        var framesCount = getFramesCountFromBase(myCurrentSequence);
        if (framesCount != 0) {
          return framesCount;
        }
      }
      
      var keyFrames = myCurrentSequence.myKeyFrames;
      if (keyFrames != null && keyFrames.size() > 1) {
        for (var i = 0; i < myParts.Count; i++) {
          var part = myParts[i];
          if (part.myIndependent) {
            var meshPart = part.mySequencePart as MeshAnimator;
            // A non-animator independent part gives nothing to count, so the sequence is treated
            // as one frame long.
            if (meshPart == null) {  // these keyframes are fake, no animation animKF
              return 1;
            }
            var result = meshPart.SequenceFrameCount;
            if (result == 0) {
              return 1;
            }
            return result;
          }
        }
      }
      return 1;
    } else {
      return myCurrentSequence.myFramesCountForComposite;
    }
  }

	/// <summary>
	/// Hotzone, bounds and blockerBounds come from the dedicated polygon fields; the other types go
	/// to getPart(partType), and the log notes that an arbitrary part is returned when several
	/// share the type.
	/// </summary>
	public override BaseObject getPartByType(PartTypeEnum partType, bool silently = false) {
		switch(partType) {
			case PartTypeEnum.hotzone:
				return myHotZone;
			case PartTypeEnum.bounds:
				return myBounds;
			case PartTypeEnum.blockerBounds:
				return myBlockerBounds;
			case PartTypeEnum.buildingBlock:
				return getPart(partType);
			case PartTypeEnum.productionArea:
				return getPart(partType);
			case PartTypeEnum.gameLogicBounds:
				return getPart(partType);
		}
		if (!silently) {
			GameContext.GetLogger()?.Log("return default getPart(partType). Вы получите случайный парт, если таких несколько");
		}
		return getPart(partType);
	}

  /// <summary>
  /// Central switch used by every setSequence variant. It resolves the camera variant, updates the
  /// bounds and slot registries, may detour into an in-animation, forwards the switch to parts,
  /// then resets frame count, timing and mesh.
  /// </summary>
  private void setSequenceImpl(int sequenceIndex, bool checkIn, 
  SequenceSwitchType sequenceSwitchType= SequenceSwitchType.Normal) {
    // Destroyed animators ignore switches, and such calls do not count toward
    // mySequenceChangesCount.
    if (!isAlive()) {
      return;
    }
    mySequenceChangesCount ++;
    lastProcessedFrame = -1;
    // A pending stop is cancelled, so switching during an out-animation keeps the updater running.
    if (DeltaTimeUpdaterComponent.IsStopping()) {
      DeltaTimeUpdaterComponent.CancelStopping();
    }
    var baseSequence = mySequences.at(sequenceIndex);
    // An out-of-range index returns here and leaves the previous sequence playing.
    if (baseSequence == null) {
      return;
    }
    myBaseSequence = baseSequence;
    // Camera variant lookup: the requested camera first, then camera 6, then the lowest non-null
    // slot; the last two also move myCurrentCamera so later switches stay on that camera.
    if (baseSequence.myCameras != null && !baseSequence.myCameras.isEmpty()) {
      var sequence = baseSequence.myCameras.at(myCurrentCamera);
      if (sequence != null) {
        myCurrentSequence = sequence;
      } else {
        if (baseSequence.myCameras.at(6) != null) {
          myCurrentSequence = baseSequence.myCameras.at(6);
          myCurrentCamera = 6;
        } else {
          for (var i = 0; i < baseSequence.myCameras.size(); i++) {
            if (baseSequence.myCameras.at(i) != null) {
              myCurrentSequence = baseSequence.myCameras.at(i);
              myCurrentCamera = i;
              break;
            }
          }
        }
      }
    } else {
      myCurrentSequence = baseSequence;
    }
    // The registries are keyed by the main sequence name, so a transition such as an in-sequence
    // reports the bounds and slots of the sequence it belongs to.
    var sequenceName = getCurrentSequenceName(true);
    var originalSequence = getSequence(sequenceName);
    int numOfCams = 0;
    if(originalSequence.myCameras != null) {
      numOfCams = originalSequence.myCameras.size();
    }
    if (myHotZone != null) {
      myHotZone.setBoundsRegistryItem(sequenceName, originalSequence, myCurrentCamera, numOfCams);
    }
    if (myBounds != null) {
      myBounds.setBoundsRegistryItem(sequenceName, originalSequence, myCurrentCamera, numOfCams);
    }
    if (myBlockerBounds != null) {
      myBlockerBounds.setBoundsRegistryItem(sequenceName, originalSequence, myCurrentCamera, numOfCams);
    }
    mySlotsHolder.setSlotsRegistryItem(this, sequenceName, originalSequence, myCurrentCamera, numOfCams);
    
    // Keyframes beyond the base animator's frame count are pulled onto the last frame; with 10
    // base frames a keyframe at frame 12 moves to frame 9 and still fires.
    if (!myIsImported) {
      var framesCount = getFramesCountFromBase(baseSequence);
      var keyFrames = myCurrentSequence.myKeyFrames;
      if (keyFrames != null) {
        for (var i = 0; i < keyFrames.size(); i++) {
          var keyFrame = keyFrames.at(i);
          if (framesCount != 0 && keyFrame.myFrame >= framesCount) {
            keyFrame.myFrame = framesCount - 1;
          }
        }
      }
    }
    
    // Only transition sequences have mainSequenceName set; switching to a regular sequence drops
    // any pending after-in target.
    if (myCurrentSequence.mainSequenceName == null) {
      AfterInSequenceIndex = -1;
    }

    // Only non-forced switches with checkIn may detour: Normal uses the in-sequence, New prefers
    // the new-sequence and falls back to the in-sequence. The early return skips the rest, which
    // runs when the in-animation ends and switches back with Force.
    if (checkIn && sequenceSwitchType != SequenceSwitchType.Force) {
      switch (sequenceSwitchType) {
        case SequenceSwitchType.Normal:
          if (baseSequence.inSequence != null) {
            createInAnimation(sequenceIndex, baseSequence.inSequence);
            return;
          }
          break;
        case SequenceSwitchType.New:
          if (baseSequence.newSequence != null) {
            createInAnimation(sequenceIndex, baseSequence.newSequence);
            return;
          }
          if (baseSequence.inSequence != null) {
            createInAnimation(sequenceIndex, baseSequence.inSequence);
            return;
          }
          break;
      }
    }

    if (myChangedSequenceDelegate != null) {
      myChangedSequenceDelegate();
    }

    // Parts follow the switch unless they opt out, are polygons, are not animators or are
    // indicators, and in Window mode none follow. Independent parts are switched by name; the
    // others by index, which assumes their sequence order matches this animator's.
    for (var i = 0; i < myParts.Count; i++) {
      var part = myParts[i];
      if (part.myIgnoreParentSequenceAndCameraChanges) { // typically - windows
        continue;
      }
      
      if (part.mySequencePart as MeshPolygon != null) {
	      continue;
      }
      if (myMode == Mode.Window) {
	      continue;
      }
      var curPart = part.mySequencePart as MeshAnimator;
      if (curPart == null || curPart.myPartType == PartTypeEnum.indicator) { // only animators here, not NIObjects
        continue;
      }
      if (part.myIndependent) {
        curPart.setSequence(mySequencesNames.at(sequenceIndex), sequenceSwitchType);
      } else {
        curPart.setSequence(sequenceIndex, sequenceSwitchType);
      }
    }

    var frames = myCurrentSequence.myFrames;
    if (frames != null && frames.Length != 0) {
      // Composite-from-init animators count composite frames, others the length of the frame
      // array.
      if (myIsCompositeFromInit) {
        SequenceFrameCount = calculateSequenceFramesCountForComposite();
      } else {
        SequenceFrameCount = frames.Length;
      }
      // randomize frame for idle animation
      if (!GameContext.nogui() && mySequenceChangesCount == 1 && 
        myIdleSequence == myCurrentSequence.myIndex && frames.Length > 1) {
          var maxIdxRND = NIMathUtils.randomNormal(0, frames.Length - 1);
          for (var i = 0; i <= maxIdxRND; ++i) {
            setFrame(i);
          }
      } else {
        CurFrameIndex = 0;
      }
      SequenceFrameTime = calculateCurrentSequenceFrameTime();
      CurFrameTime = SequenceFrameTime;
      // Normal mode copies frame geometry directly; Multiline rebuilds its grid from the frame's
      // UV rectangle.
      var frame = frames[CurFrameIndex];
      if (myMode == Mode.Normal) {
        myMesh.vertices = frame.vertices;
        myVertices = frame.vertices;
        myMesh.uv = frame.uv;
      }
      else if (myMode == Mode.Multiline) {
        updateMesh();
      }
      updateCollider();
    }
    // Outside nogui, an animator whose time updater is not enabled at runtime is switched off as a
    // whole.
    if (!GameContext.nogui() && !DeltaTimeUpdaterComponent.EnableAtRuntime()) {
      setEnabled(false);
    }
    // Composite animators apply the keyframes of frame 0 right away, since lastProcessedFrame was
    // reset above.
    if (isComposite()) { // init failed frame, if have
      processKeyFrame(0);
    }
    _sys_getViewObject().GetComponent<MeshFilter>().sharedMesh.RecalculateBounds();
    // Toggling the collider off and on makes the physics side pick up the new mesh shape.
    if (myCollider != null) {
      myCollider.Enabled = false;
      myCollider.Enabled = true;
    }
    // Window animators refresh their width and height calc vars from the new bounds.
    if (myMode == Mode.Window) {
      setCalcVars(null);
    }
    var entity_tmp = getEntity();
    var noOp_c = entity_tmp.getComponent<NoOpComponent>(NoOpComponent.index);
    // A NoOpComponent is kept only on stand-alone animators that actually animate; parts and
    // single-frame animators lose it.
    if (myIsPart || isOneFramed()) {
      if (noOp_c != null) {
        entity_tmp.removeComponent(typeof(NoOpComponent));
      }
    } else {
      if (noOp_c == null) {
        entity_tmp.add(GameContext.entityEngine.getComponent<NoOpComponent>());
      }
    }
  }

  public Frame getCurrentFrame() {
    return myCurrentSequence.myFrames[CurFrameIndex];
  }

  /// <summary>
  /// The part's collider reports to the holder, and the holder also receives the part's window
  /// events.
  /// </summary>
  void addPartCollider(BaseObject baseObjectHolder, BaseObject part) {
    part.addCollider(baseObjectHolder);
    part.setWindowEventsHandler(baseObjectHolder);
  }

  /// <summary>
  /// Created on first request: a mesh with zero-size bounds gets a BoxCollider on the animator
  /// itself, anything else a MeshCollider on the view object with mesh cooking turned off.
  /// </summary>
  public override ni.utils.colliders.BaseCollider getCollider() {
    if (myCollider == null) {
      if (myMesh.bounds.size == Vector3.zero) {
        myCollider = new BaseCollider(this, this.GetOrAddComponent<BoxCollider>());
      } else {
        var collider = _sys_getViewObject().GetOrAddComponent<MeshCollider>();
        collider.cookingOptions= MeshColliderCookingOptions.None;
        myCollider = new BaseCollider(this, collider);
      }
    }
    return myCollider;
  }

  /// <summary>
  /// Hotzone parts get colliders reporting to the holder. Bounds parts only get their own collider
  /// created. Returns true when at least one hotzone was found.
  /// </summary>
  public bool addHotzoneCollider(BaseObject baseObjectHolder) {
    bool result = false;
    for (var i = 0; i < myParts.Count; i++) {
      var part = myParts[i].mySequencePart;
      if (part.PartType == PartTypeEnum.hotzone) {
        result = true;
        addPartCollider(baseObjectHolder, part);
      } else if (part.PartType == PartTypeEnum.bounds) {
        // Bounds parts still need a collider built even when no hotzone exists.
        part.getCollider(); //note: It is needed when bounds parts without hotzone.
      }
    }
    return result;
  }

  /// <summary>
  /// Without a listener the animator is its own holder and registers for updates. A hotzone takes
  /// over hit testing completely; composite animators otherwise give each visible part a collider,
  /// and composite-from-init ones stop there. Everything else gets its own collider, listener and
  /// hover registration.
  /// </summary>
  public override void addCollider(BaseObject? listener = null) {
    BaseObject baseObjectHolder;
    if (listener != null) {
      baseObjectHolder = listener;
    } else {
      baseObjectHolder = this;
      baseObjectHolder.registerForUpdates(); // have to register baseObject for update
    }
    if (addHotzoneCollider(baseObjectHolder)) {
      return;
    }
    if (isComposite() && myMode != Mode.Window) {
      for (var i = 0; i < myParts.Count; i++) {
        var part = myParts[i].mySequencePart;
        if (isTechPartType(part.PartType) || part.PartType == PartTypeEnum.indicator) {
          continue;
        }
        addPartCollider(baseObjectHolder, part);
      }
      if (myIsCompositeFromInit) {
        return;
      }
    }
    var newCollider = getCollider();
    if (listener != null) {
      newCollider.setListener(listener);
    }
    updateCollider();
    registerHoverCollider(newCollider, listener);
  }

  /// <summary>
  /// Composite non-window animators unregister from updates and strip every part's collider; others
  /// use the base behaviour.
  /// </summary>
  public override void removeCollider() {
    if (isComposite() && myMode != Mode.Window) {
      unRegisterForUpdates();
      for (var i = 0; i < myParts.Count; i++) {
        myParts[i].mySequencePart.removeCollider();
      }
    } else {
      base.removeCollider();
    }
  }

  /// <summary>
  /// Multiline animators push the rebuilt mesh into the MeshCollider, composite animators refresh
  /// parts in reverse order, and tiled renderers receive the current frame's UV corners 0 and 2
  /// plus its rotation flag.
  /// </summary>
  public override void updateCollider() {
    if (myMode == Mode.Multiline && myCollider != null) {
      ((MeshCollider)myCollider.getPhysicCollider()).sharedMesh = myMesh;
    }
    if (isComposite()) {
      var count = myParts.Count;
      while (--count >= 0) {
        myParts[count].mySequencePart.updateCollider();
      }
    }
    if (rendererHolder != null && rendererHolder.isTiled()) {
      var frame = myCurrentSequence.myFrames[CurFrameIndex];
      var frameUVs = frame.uv;
      Vector2 uvTopLeft = frameUVs[0]; 
      Vector2 uvBottomRight = frameUVs[2]; 
      rendererHolder.setUVs(uvTopLeft.x, uvTopLeft.y, uvBottomRight.x, uvBottomRight.y);
      
      if (rendererHolder.IsRotated != frame.myRotated) {
        rendererHolder.IsRotated = frame.myRotated;
      }
      updateShader();
    }
  }

  public int getSequenceIndex(Str sequenceName) {
    var sequence = mySequencesMap[sequenceName];
    if (sequence != null) {
      return sequence.myIndex;
    }
    return -1;
  }

  public Sequence getBaseSequence() {
    return myBaseSequence;
  }

  public Sequence getCurrentSequence() {
    return myCurrentSequence;
  }

  public int getCurrentSequenceIndex() {
    return myCurrentSequence.myIndex; // e.g. if myCurrentSequence is "idle0/2", then we should get index of "idle0"
  }

  /// <summary>
  /// With no sequence set, the default sequence's name is returned; transition sequences report
  /// their main sequence name only when asked.
  /// </summary>
  public Str getCurrentSequenceName(bool getMainSequenceName = false) {
    if (myCurrentSequence == null) {
      return mySequencesNames.at(getDefaultSequence());
    }
    if (getMainSequenceName && myCurrentSequence.mainSequenceName != null) {
      return myCurrentSequence.mainSequenceName;
    }
    return mySequencesNames.at(myCurrentSequence.myIndex); // e.g. if myCurrentSequence is "idle0/2", then we should get "idle0" 
  }

  public float getCurrentSequenceFPS() {
    return myCurrentSequence.myFPS;
  }

  /// <summary>
  /// Composite FPS is read from the first non-null camera variant, since the base entry of a
  /// camera-split sequence may not carry frames of its own.
  /// </summary>
  float getSequenceFPSForComposite(Sequence sequence) {
    if (sequence.myCameras != null) {
      for (var i = 0; i < sequence.myCameras.size(); i++) {
        var curSequence = sequence.myCameras.at(i);
        if (curSequence != null) {
          return curSequence.myFPS;
        }
      }
    }
    return sequence.myFPS;
  }

  public float getSequenceFPS(Str sequenceName) {
    var sequenceIndex = getSequenceIndex(sequenceName); 
    if (sequenceIndex >= 0) {
      if (isComposite()) {
        return getSequenceFPSForComposite(mySequences.at(sequenceIndex));
      }
      return mySequences.at(sequenceIndex).myFPS;
    }
    return -1;
  }

  /// <summary>
  /// Do not use it outside of this!
  /// </summary>
  void setSequenceCoeff(Sequence sequence, float newFPS) {
    sequence.myFPS = newFPS;
    sequence.mySpeedCoeff = newFPS / 30f;
  }

  /// <summary>
  /// Composite sequences keep FPS and speed coefficient in step on every camera variant as well as
  /// on the entry itself.
  /// </summary>
  void setSequenceFPSForComposite(Sequence sequence, float fps) {
    if (sequence.myCameras != null) {
      for (var i = 0; i < sequence.myCameras.size(); i++) {
        var curSequence = sequence.myCameras.at(i);
        if (curSequence != null) {
          setSequenceCoeff(curSequence, fps);
        }
      }
    }
    setSequenceCoeff(sequence, fps);
  }

  /// <summary>
  /// Composite animators update FPS and coefficient on both the base and current sequences.
  /// Non-composite ones change only myFPS, on every camera variant and on the current sequence,
  /// then recompute SequenceFrameTime. A sequence loaded at 30 fps (coefficient 1) set to 15 fps
  /// gets 1/15 s per frame.
  /// </summary>
  public void setCurrentSequenceFPS(float fps) {
    if (isComposite()) {
      setSequenceFPSForComposite(myBaseSequence, fps);
      setSequenceFPSForComposite(myCurrentSequence, fps);
    } else {
      if (myBaseSequence.myCameras != null) {
        for (var i = 0; i < myBaseSequence.myCameras.size(); i++) {
          if (myBaseSequence.myCameras.at(i) != null) {
            myBaseSequence.myCameras.at(i).myFPS = fps;
          }
        }
      }
      myCurrentSequence.myFPS = fps;
      SequenceFrameTime = calculateCurrentSequenceFrameTime(); 
    }
  }

  /// <summary>
  /// The base value is mySpeedCoeff / myFPS. A part whose parent sequence has more frames is
  /// stretched to the parent's length: parent 20 frames and child 10 frames doubles the child's
  /// frame time.
  /// </summary>
  private float calculateCurrentSequenceFrameTime() {
    var result = 1 / myCurrentSequence.myFPS * myCurrentSequence.mySpeedCoeff;
    if (myIsPart) {
      var parentAnimator = Parent as MeshAnimator;
      if (parentAnimator != null) {
        var parentSequence = parentAnimator.getCurrentSequence();
        var currentSequence = getCurrentSequence();
        if (parentSequence != null && currentSequence != null) {
          float parentSequenceFramesCount = parentAnimator.getSequenceFrameCount(parentSequence);
          float childSequenceFramesCount = getSequenceFrameCount(currentSequence);
          if (childSequenceFramesCount != 0 && parentSequenceFramesCount != 0 
            && parentSequenceFramesCount > childSequenceFramesCount) {
            result *= parentSequenceFramesCount / childSequenceFramesCount;
          }
        }
      }
    }
    return result;
  }


  /// <summary>
  /// Unknown names are ignored. Composite animators update the named sequence's FPS and coefficient
  /// only, while non-composite ones also retime playback when the named sequence is the current
  /// one.
  /// </summary>
  public void setSequenceFPS(Str sequenceName, float fps) {
    var sequenceIndex = getSequenceIndex(sequenceName);
    if (sequenceIndex >= 0) {
      if (isComposite()) {
        setSequenceFPSForComposite(mySequences.at(sequenceIndex), fps);
        return;
      }
      mySequences.at(sequenceIndex).myFPS = fps; 
      if (sequenceIndex == getCurrentSequenceIndex()) {
        setCurrentSequenceFPS(fps);
      }
    }
  }

  /// <summary>
  /// Duration in seconds: 24 frames at 12 fps gives 2 s.
  /// </summary>
  public float getCurrentSequenceDuration() {
    return getSequenceFrameCount(myCurrentSequence) / myCurrentSequence.myFPS;
  }

  /// <summary>
  /// A camera-split sequence whose own entry has no frames is measured through camera 0; unknown
  /// names give 0.
  /// </summary>
  public float getSequenceDuration(Str sequenceName) {
    var sequenceIndex = getSequenceIndex(sequenceName);
    if (sequenceIndex >= 0) {
      var sequence = mySequences.at(sequenceIndex);
      float framesCount = getSequenceFrameCount(sequence);
      if (NIMathUtils.zero(framesCount) && sequence.myCameras != null && sequence.myCameras.size() > 0) {
        framesCount = getSequenceFrameCount(sequence.myCameras.at(0));
      }
      framesCount = framesCount / sequence.myFPS;
      return framesCount;
    }
    return 0f;
  }

  public int getCurrentSequenceFrame() {
    return CurFrameIndex;
  }

  /// <summary>
  /// time is in milliseconds; 12 frames over 400 ms give 12 × 1000 / 400 = 30 fps and a coefficient
  /// of 1. A zero result (no frames) is replaced by 1 fps.
  /// </summary>
  void _fitSequenceLength(Sequence sequence, double time) {
    int framesCount;
    if (!myIsImported) {
      framesCount = getFramesCountFromBase(sequence);
    } else {
      framesCount = getSequenceFrameCount(sequence);
    }
    float newFPS = (float) (framesCount * 1000f / time);
    if (newFPS == 0f)
      newFPS = 1f;
    setSequenceCoeff(sequence, newFPS);
  }

  /// <summary>
  /// Camera-split sequences are fitted per variant, each by its own frame count.
  /// </summary>
  public void fitSequenceLength(Sequence sequence, int time) {
    if (sequence.myCameras != null) {
      for (var i = 0; i < sequence.myCameras.size(); i++) {
        var curSequence = sequence.myCameras.at(i);
        if (curSequence != null) {
          _fitSequenceLength(curSequence, time);
        }
      }
    } else {
      _fitSequenceLength(sequence, time);
    }
  }

  /// <summary>
  /// Both entry transitions of the named sequence, in and new, are fitted to the same length.
  /// </summary>
  public void setInSequenceLength(Str sequenceName, int time) {
    var sequenceIndex = getSequenceIndex(sequenceName);
    if (sequenceIndex >= 0) {
      var inSequence = mySequences.at(sequenceIndex).inSequence;
      if (inSequence != null) {
        fitSequenceLength(inSequence, time);
      }
      var newSequence = mySequences.at(sequenceIndex).newSequence;
      if (newSequence != null) {
        fitSequenceLength(newSequence, time);
      }
    }
  }

  /// <summary>
  /// Appends two keyframes to the current out sequence for the first shadow part: alpha 1 at frame
  /// 0 and alpha 0 on its last composite frame, so the shadow fades out with the object. Each call
  /// appends another pair, and without a shadow part it only logs.
  /// </summary>
  public void addHidingTweenForShadow() {
    var outSeq = myCurrentSequence.outSequence;
    if (outSeq != null) {
      BaseObject? shadowPart = null;
      Str shadowPartName = null;
      for (var i = 0; i < myParts.Count; i++) {
        if (PartTypeEnum.shadow == myParts[i].mySequencePart.PartType) {
          shadowPart = myParts[i].mySequencePart;
          shadowPartName = myParts[i].mySequenceName;
          break;
        }
      }
      if (shadowPart == null) {
        GameContext.GetLogger()?.Log("red", "У объекта нет тени: " + name);
        return;
      }
      
      var fadeInFrame = new KeyParameter.ColorParameter {
        Alpha = 1.0f
      };
      var fadeInKeyFrame = new KeyFrame() {
        myCamera = 6, // any camera
        myPart = shadowPart,
        myPartName = shadowPartName,
        // mySequence initially could be wrong
        mySequence = ((MeshAnimator) shadowPart).getCurrentSequenceName(),
        myFrame = 0,
        myTweenParameters = new List<KeyParameter>() {
          fadeInFrame
        }
      };
      var fadeOutFrame = new KeyParameter.ColorParameter {
        Alpha = 0.0f
      };
      var fadeOurKeyFrame = new KeyFrame() {
        // mySequence initially could be wrong
        myCamera = 6, // any camera
        myPart = shadowPart,
        myPartName = shadowPartName,
        mySequence = ((MeshAnimator) shadowPart).getCurrentSequenceName(),
        myFrame = outSeq.myFramesCountForComposite - 1,
        myTweenParameters = new List<KeyParameter>() {
          fadeOutFrame
        }
      };
      var keyFrames = outSeq.myKeyFrames;
      if (keyFrames == null) {
        keyFrames = new ItemList<KeyFrame>(8);
        outSeq.myKeyFrames = keyFrames;
      }
      keyFrames.add(fadeInKeyFrame);
      keyFrames.add(fadeOurKeyFrame);
    }
  }
  
  /// <summary>
  /// Both exit transitions, out and delete, are fitted to the same length.
  /// </summary>
  public void setOutSequenceLength(Str sequenceName, int time) {
    var sequenceIndex = getSequenceIndex(sequenceName);
    if (sequenceIndex >= 0) {
      var outSequence = mySequences.at(sequenceIndex).outSequence;
      if (outSequence != null) {
        fitSequenceLength(outSequence, time);
      }
      var delSequence = mySequences.at(sequenceIndex).delSequence;
      if (delSequence != null) {
        fitSequenceLength(delSequence, time);
      }
    }
  }

  /// <summary>
  /// The out sequence takes precedence over the delete sequence; camera-split ones are measured
  /// through camera 0, and 0 is returned when neither exists.
  /// </summary>
  public float getOutSequenceDuration(Str sequenceName) {
    var sequenceIndex = getSequenceIndex(sequenceName);
    if (sequenceIndex >= 0) {
      var outSequence = mySequences.at(sequenceIndex).outSequence;
      if (outSequence != null) {
        float framesCount = getSequenceFrameCount(outSequence);
        if (NIMathUtils.zero(framesCount) && outSequence.myCameras != null && outSequence.myCameras.size() > 0) {
          framesCount = getSequenceFrameCount(outSequence.myCameras.at(0));
        }
        framesCount = framesCount / outSequence.myFPS;
        return framesCount;
      }
      var delSequence = mySequences.at(sequenceIndex).delSequence;
      if (delSequence != null) {
        float framesCount = getSequenceFrameCount(delSequence);
        if (NIMathUtils.zero(framesCount) && delSequence.myCameras != null && delSequence.myCameras.size() > 0) {
          framesCount = getSequenceFrameCount(delSequence.myCameras.at(0));
        }
        framesCount = framesCount / delSequence.myFPS;
        return framesCount;
      }
    }
    return 0f;
  }

  public int getSequenceFrameCountByName(Str sequenceName) {
    var sequenceIndex = getSequenceIndex(sequenceName);
    if (sequenceIndex >= 0) {
      var sequence = mySequences.at(sequenceIndex);
      var framesCount = getSequenceFrameCount(sequence);
      if (NIMathUtils.zero(framesCount) && sequence.myCameras != null && sequence.myCameras.size() > 0) {
        framesCount = getSequenceFrameCount(sequence.myCameras.at(0));
      }
      return framesCount;
    }
    return 0;
  }

  /// <summary>
  /// @return количество фреймов, а не ключевых кадров!
  /// </summary>
  public int getSequenceFrameCount(Sequence sequence) {
    if (sequence.myFrames == null) return 0;
    if (isCompositeFromInit()) {
      return sequence.myFramesCountForComposite;
    }
    return sequence.myFrames.Length;
  }
  /// <summary>
  /// Any animator part that still animates makes the whole animator animate. Otherwise only a
  /// current sequence with at most one frame and no keyframes counts as one-framed, and no current
  /// sequence counts as well.
  /// </summary>
  public override bool isOneFramed() {
    if (isComposite()) {
      for (var i = 0; i < myParts.Count; i++) {
        var curPart = myParts[i].mySequencePart as MeshAnimator;
        if (curPart != null && !curPart.isOneFramed()) {
          return false;
        }
      }
    }
    // at this point we have no slave animators
    if (myCurrentSequence != null) {
      if (myCurrentSequence.myFrames.Length <= 1) {
        // And there are no keyframes in sequence, therefore nothing will animate
        var keyFrames = myCurrentSequence.myKeyFrames;
        if (keyFrames == null || keyFrames.size() == 0) {
          return true;
        }
      }
      return false;
    }
    return true;
  }

  /// <summary>
  /// Does nothing outside Normal mode. Composite animators rebuild state by replay: independent
  /// animator parts go back to frame 0, keyframe 0 is applied, time advances by a hundredth of a
  /// frame, and each further frame up to frameIndex gets one frame of time plus its keyframes.
  /// </summary>
  public void setFrame(int frameIndex) {
    if (myMode != Mode.Normal) {
      return;
    }
    if (isComposite()) {
      if (myCurrentSequence != null) {
        if (myCurrentSequence.myKeyFrames != null) {
          for (var i = 0; i < myParts.Count; i++) {
            var part = myParts[i];
            var curPart = part.mySequencePart as MeshAnimator;
            if (curPart != null && part.myIndependent) {
              curPart.setFrame(0);
            }
          }
          // init zero frame
          processKeyFrame(0);
          // The frame time is captured once, because _update keeps changing CurFrameTime during
          // the replay.
          var frameTime = CurFrameTime;
          var frameTime100 = frameTime * 0.01f;
          _update(frameTime100);
          for (var i = 1; i <= frameIndex; i++) {
            _update(frameTime);
            processKeyFrame(i);
          }
          CurFrameIndex = frameIndex;
        }
      }
    } else {
      // Non-composite animators copy the frame geometry directly; an out-of-range index is
      // ignored.
      if (frameIndex < myCurrentSequence.myFrames.Length) {
        CurFrameIndex = frameIndex;
        var frame = myCurrentSequence.myFrames[CurFrameIndex];
        myMesh.vertices = frame.vertices;
        myVertices = frame.vertices;
        myMesh.uv = frame.uv;
        updateCollider();
      }
    }
  }

  /// <summary>
  /// No range check here; updateMesh reads myCurrentSequence.myFrames[CurFrameIndex] and does
  /// nothing outside Multiline mode.
  /// </summary>
  public void setMultilineFrame(int frameIndex) {
    CurFrameIndex = frameIndex; 
    updateMesh();
  }

  /// <summary>
  /// Every keyframe's process() tweens run on each call, so interpolations between keyframes
  /// advance. Keyframes sitting exactly on this frame then also run their own tweens and commands.
  /// Repeating the last processed frame does nothing.
  /// </summary>
  private void processKeyFrame(int currentSequenceFrame) {
    if (lastProcessedFrame == currentSequenceFrame) {
      return;
    }
    var keyFrames = myCurrentSequence.myKeyFrames;
    if (keyFrames == null) {
      return;
    }
    bool done = false;
    var xList = keyFrames;
    var count = xList.size();
    for (var j = 0; j < count; j++) {
      var keyFrame = xList.at(j);
      if (currentSequenceFrame == keyFrame.myFrame) {
        done = true;
      }
      var tweens = keyFrame.process(this, xList, keyFrame, j, DeltaTimeUpdaterComponent.GameplayTime());
      if (tweens != null) {
				for (int i = 0, len = tweens.Count; i < len; i++){
					tweens[i].runTween(currentSequenceFrame);
				}
      }
    }
    if (done) {
      for (var i = 0; i < count; i++) {
        var keyFrame = xList.at(i);
        if (currentSequenceFrame == keyFrame.myFrame) {
          var tweens = keyFrame.getTweens();
          if (tweens != null) {
						for (int j = 0, len = tweens.Count; j < len; j++){
							tweens[j].runTween(currentSequenceFrame);
						}
          }
          KeyFrameCommand.doCommands(this, keyFrame.myPart, keyFrame.myCommands);
        }
      }
    }
    lastProcessedFrame = currentSequenceFrame;
  }
  
  /// <summary>
  /// Skips work when no sequence is set, a non-composite sequence has one frame, or the updater is
  /// not running. The delta comes from gameplay or real time as the updater requests and is capped
  /// at time100.
  /// </summary>
  public override void update(float deltaTime, float gameplayDeltaTime) {
    if (myCurrentSequence == null) {
      return;
    }
    var compositeMeshAnimator = isComposite();
    if (!compositeMeshAnimator && myCurrentSequence.myFrames.Length == 1) {
      return;
    }
    var timeController = DeltaTimeUpdaterComponent;
    if (!timeController.IsRunning()) {
      return;
    }
    var time = (timeController.GameplayTime()) ? gameplayDeltaTime: deltaTime;
    if (time > time100) {
      time = time100;
    }
    // Composite animators with keyframes split the delta into steps so keyframes run on each frame
    // in between. Each step spends CurFrameTime / speedCoeff real seconds, the time left on the
    // current frame, and the remainder is applied at the end. A 0.1 s delta at coefficient 1 and
    // 1/30 s frames gives 3 steps.
    if (compositeMeshAnimator && myCurrentSequence.myKeyFrames != null) {
      var speedCoeff = myCurrentSequence.mySpeedCoeff;
      var steps = (int) (time * speedCoeff / SequenceFrameTime);
      for (var i = 0; i < steps; i++) {
        var stepTime = CurFrameTime / speedCoeff;
        time -= stepTime;   
        _update(stepTime); 
        processKeyFrame(CurFrameIndex);
      }   
      if (time > 0) {
        _update(time); 
        processKeyFrame(CurFrameIndex);
      }
    } else {
      _update(time);
    }
  }

  /// <summary>
  /// The hook runs every time; the one-shot delegate runs once and is cleared, and its return value
  /// tells _update whether to hold the last frame.
  /// </summary>
  bool processEndOfAnimationDelegate(Sequence sequence) {
    if(sequence.endOfAnimationHook != null) {
      sequence.endOfAnimationHook();
    }
    var ret = sequence._sys_endOfAnimationDelegate;
    if (ret != null) {
      var result = ret();
      sequence._sys_endOfAnimationDelegate = null;
      return result;
    }
    return false;
  }

  /// <summary>
  /// Scales time by the sequence's speed coefficient and passes the scaled time to every part, so
  /// parts slow down or speed up with their parent.
  /// </summary>
  void _update(float dTime) {
    if (dTime <= 0) {
      return;
    }
    var partsCount = myParts.Count;
    if (myCurrentSequence == null) {
      Debug.LogError("NullSequence in: " + myName);
    } else {
      dTime *= myCurrentSequence.mySpeedCoeff;
    }
    if (partsCount > 0) {
      for (var i = 0; i < partsCount; i++) {
        var part = myParts[i].mySequencePart;
        if (part != null) {
          part.update(dTime, dTime);
        } else {
          Debug.LogError("NULL");
        }
      }
    }
    // Single-frame sequences reach their end on every update, so end delegates fire from the first
    // update on.
    if (SequenceFrameCount == 1) {
      processEndOfAnimationDelegate(myCurrentSequence);
    } else {
      CurFrameTime -= dTime;
      // Frame step on underflow: with frames of 0.1 and CurFrameTime at -0.25, the remainder is
      // 0.05, 3 frames are skipped and 0.05 is left on the new frame.
      if (CurFrameTime < 0) {
        var restOfFrameTime = -CurFrameTime % SequenceFrameTime;
        var framesSkip = (int) (-CurFrameTime / SequenceFrameTime) + 1;
        CurFrameTime = SequenceFrameTime - restOfFrameTime;
        CurFrameIndex += framesSkip;
        var maxFrameIdx = SequenceFrameCount - 1;
        // Past the last frame a locked sequence holds its final frame. A transition sequence of
        // its main sequence returns without wrapping or touching the mesh. Everything else wraps:
        // 8 frames, index 7 plus 3 skipped lands on frame 2.
        if (CurFrameIndex > maxFrameIdx) {
          var isLocked = processEndOfAnimationDelegate(myCurrentSequence);
          if( isLocked ) {
            CurFrameIndex = maxFrameIdx;
          } else {
            var mainSequence = myCurrentSequence.mainSequence;
            if (mainSequence != null) {
              var outSeq = mainSequence.outSequence;
              if (outSeq != null && outSeq == myCurrentSequence) {
                return;
							}
              var inSeq = mainSequence.inSequence;
              if (inSeq != null && inSeq == myCurrentSequence) {
                return;
							}
              var delSeq = mainSequence.delSequence;
              if (delSeq != null && delSeq == myCurrentSequence) {
                return;
							}
              var newSeq = mainSequence.newSequence;
              if (newSeq != null && newSeq == myCurrentSequence) {
                return;
							}
						}
            CurFrameIndex %= SequenceFrameCount;
          }
        }
        if (myCurrentSequence != null) {
          // Only Normal mode copies frame geometry here, but the collider is refreshed in every
          // mode whenever the sequence has frames.
          if (!myIsCompositeFromInit) {
            var frames = myCurrentSequence.myFrames;
            var framesLength = frames.Length;
            if (framesLength > 0 ) {
              if (myMode == Mode.Normal && CurFrameIndex < framesLength) {
                var frame = frames[CurFrameIndex];
                myMesh.vertices = frame.vertices;
                myVertices = frame.vertices;
                myMesh.uv = frame.uv;
              }
              updateCollider();
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Sets the index without replaying keyframes. Composite animators push the index to their
  /// dependent animator parts only; non-composite ones copy the frame geometry in any mode,
  /// ignoring out-of-range indices.
  /// </summary>
  public void forceSetFrame(int frameIndex) {
    if (isComposite()) {
      for (var i = 0; i < myParts.Count; i++) {
        var part = myParts[i];
        var meshPart = part.mySequencePart as MeshAnimator;
        if (meshPart != null && !part.myIndependent) {
          meshPart.forceSetFrame(frameIndex);
        }
      }
      CurFrameIndex = frameIndex;
    } else {
      if (frameIndex < myCurrentSequence.myFrames.Length)
      {
        CurFrameIndex = frameIndex;
        var frame = myCurrentSequence.myFrames[CurFrameIndex];
        myMesh.vertices = frame.vertices;myVertices = frame.vertices;myMesh.uv = frame.uv;
        updateCollider();
      }
    }
  }
  
  /// <summary>
  /// Returns -1 when the text after the slash is not an integer, which keeps the full name as an
  /// ordinary sequence.
  /// </summary>
  private int parseCamera(Str sequenceNamePart) {
    int parsedCamera;
    if (NIMathUtils.TryParse(sequenceNamePart.String, out parsedCamera)) {
      return parsedCamera;
    }
    return -1;
  }
  
  /// <summary>
  /// Stand-alone animators take the FPS from AnimatorRegistry first; -1 means no registry value,
  /// and then the JSON "fps" is used with 0 as default. The speed coefficient is always FPS / 30.
  /// </summary>
  private void readFPS(Str sequenceName, Sequence sequence, JsonSerializer sequenceData) {
    int fpsFromRegistry = -1;
    if (!myIsPart) {
      fpsFromRegistry = AnimatorRegistry.getFPSFromRegistry(myName.String, sequenceName.String, -1);
    }
    if (fpsFromRegistry == -1) {
      var sequenceFPS = sequenceData.getInt("fps", 0);
      sequence.myFPS = sequenceFPS;
      sequence.mySpeedCoeff = sequenceFPS / 30f;
    } else {
      sequence.myFPS = fpsFromRegistry;
      sequence.mySpeedCoeff = fpsFromRegistry / 30f;
    }
  }
  
  /// <summary>
  /// Frames are decoded one by one by AnimatorRegistry.readFrame, and the sequence's keyframes are
  /// read afterwards.
  /// </summary>
  private void readFrames(Sequence sequence, JsonSerializer sequenceData) {
    var framesArray = sequenceData.getJsonSerializerArray("frames");
    var size = framesArray.size();
    sequence.myFrames = new Frame[size];
    for (var k = 0; k < size; k++) {
      var frame = AnimatorRegistry.readFrame(framesArray, k);
      sequence.myFrames[k] = frame; 
    }
    readKeyFrames(sequence, sequenceData);
  }
  
  /// <summary>
  /// The keyframe list is created only when the JSON has keyframes. put writes keyframe j at index
  /// j, so reading into an existing list replaces entries with the same index.
  /// </summary>
  private void readKeyFrames(Sequence sequence, JsonSerializer sequenceData) {
    var keyFramesArray = sequenceData.getJsonSerializerArray("keyframes");
    if (keyFramesArray != null) {
      if (sequence.myKeyFrames == null) {
        sequence.myKeyFrames = new ItemList<KeyFrame>(8);
      }
      var keyFrames = sequence.myKeyFrames;
      for (var j = 0; j < keyFramesArray.size(); j++) {
        var keyframeData = keyFramesArray.getItem(j);
        var keyFrame = new KeyFrame();
        keyFrames.put(j, keyFrame);
        keyFrame.unSerialize(keyframeData);
      }
    }
  }

  /// <summary>
  /// Matches the part name given to addPart, not the part's own sequence, and returns the first
  /// match or null.
  /// </summary>
  public override BaseObject? getPart(Str sequenceName) {
    for (var i = 0; i < myParts.Count; i++) {
      if (sequenceName == myParts[i].mySequenceName) {
        return myParts[i].mySequencePart;
      }
    }
    return null;
  }

  /// <summary>
  /// Renames and reparents the part, marks it as a part, and records how it follows this animator's
  /// sequence and camera changes. Shadows, force-up and tech parts then get special handling, and
  /// the transform is applied once at the end.
  /// </summary>
  public override void addPart(Str partName, 
    BaseObject part, 
    Vector3 localPosition, 
    PartTypeEnum partType= PartTypeEnum.normal,
    bool independent = false, 
    bool ignoreParentSequenceAndCameraChanges= false) {
    part.name = partName.String;
    part.setName(partName);
    part.PartType = partType; 
    addChild(part);
    part.myIsPart = true;
    part.TransformDataComponent.SetPosition(localPosition);
    var partt = new SequencePart();
    partt.myIndependent = independent;
    partt.myIgnoreParentSequenceAndCameraChanges = ignoreParentSequenceAndCameraChanges;
    partt.mySequencePart = part;
    partt.mySequenceName = partName;
    myParts.Add(partt);
    if (partType == PartTypeEnum.shadow) {
      myShadow = part;
      // A shadow at the origin is moved to z 0.001 so it does not sit at exactly the parent's
      // depth.
      if (localPosition == Vector3.zero) {
        part.TransformDataComponent.SetPosition(new Vector3(0,0,0.001f));
      }
    } else
    if (partType == PartTypeEnum.fup) { // Force Up
      myForceUpParts ??= new List<SequencePart>();
      myForceUpParts.Add(partt);
    } else if (isTechPartType(partType)) {
        part.rendererHolder.Enabled = false; // temporarily turn off for perf
        if (part.getCollider() != null) {
          part.getCollider().setListener(this); // listen hover events and pass them to parent object
        }
    }
    part.TransformDataComponent.ApplyChanges();
  }

  /// <summary>
  /// Composite animators first drop every keyframe that targets the part, in each sequence and
  /// camera variant, walking backwards so removals don't skip entries. The part is then taken out
  /// of myParts but not detached or destroyed; callers such as addPartsFromBoundsRegistry destroy
  /// it themselves.
  /// </summary>
  public override void removePart(BaseObject part) {
    part.myIsPart = false;
    if (isComposite()) {
      for (var j = 0; j < mySequences.size(); j++) {
        var sequence = mySequences.at(j);
        if (sequence.myKeyFrames != null) {
          for (var i = sequence.myKeyFrames.size() - 1; i >= 0; i--) {
            if (sequence.myKeyFrames.at(i).getPart(this) == part) {
              sequence.myKeyFrames.remove(i);
            }
          }
          sequence._resetKeyFrames();
        }
        if (sequence.myCameras != null) {
          for (var i = 0; i < sequence.myCameras.size(); i++) {
            var cameraSequence = sequence.myCameras.at(i);
            if (cameraSequence != null && cameraSequence.myKeyFrames != null) {
              for (var k = cameraSequence.myKeyFrames.size() - 1; k >= 0; k--) {
                if (cameraSequence.myKeyFrames.at(k).getPart(this) == part) {
                  cameraSequence.myKeyFrames.remove(k);
                }
              }
              cameraSequence._resetKeyFrames();
            }
          }
        }
      }
    }
    for (var i = 0; i < myParts.Count; i++) {
      if (myParts[i].mySequencePart == part) {
        myParts.RemoveAt(i);
        break;
      }
    }
  }

	public override IReadOnlyList<SequencePart> getParts() {
		return myParts;
	}

	/// <summary>
	/// Appends the sequence at the next index in all three lookups. An FPS of zero or less becomes
	/// 30, and the idle name becomes the default sequence, though not the idle one.
	/// </summary>
	public void _sys_addSequence(Str sequenceName, Sequence sequence) {
    var index = mySequences.size();
    sequence.myIndex = index;
    mySequences.put(index, sequence);
    mySequencesNames.put(index, sequenceName);
    mySequencesMap.Put(sequenceName, sequence);
    if (sequence.myFPS <= 0f) {
      sequence.myFPS = 30f;
    }
    if (sequenceName == SystemStrings.str_idle0) {
      myDefaultSequence = index;
    }
  }

  /// <summary>
  /// Removes the sequence, renumbers the rest so each myIndex equals its position, and keeps the
  /// default pointing at the same sequence. With [a, idle, b], default 1, removing a makes the
  /// default 0. Removing the default itself falls back to the idle name, or to 0.
  /// </summary>
  public void _sys_removeSequence(Str sequenceName) {
    var seq = mySequencesMap[sequenceName];
    mySequencesMap.Remove(sequenceName);
    mySequences.remove(seq.myIndex);
    if (myDefaultSequence == seq.myIndex) {
      myDefaultSequence = -1; // reset it, will be set in cycle below
    } else  if (myDefaultSequence > seq.myIndex) {
      myDefaultSequence--; // decrement default sequence index if it idx > seq.myIndex
    }
    mySequencesNames.remove(seq.myIndex);
    for (var i = 0; i < mySequences.size(); i++) {
      seq = mySequences.at(i);
      seq.myIndex = i;
      if (myDefaultSequence == -1 && mySequencesNames.at(i) == SystemStrings.str_idle0) {
        myDefaultSequence = i;
      }
    }
    if (myDefaultSequence == -1) {
      myDefaultSequence = 0; // we did not find default animation, so well set it manually
    }
  }

  /// <summary>
  /// Parts, renderer and shadow follow the combined enabled-and-visible state; tech parts keep
  /// their renderer off outside nogui.
  /// </summary>
  protected override void _sys_setEnabled() {
			bool setEnabled = isEnabled() && Visible;
			for(int i = 0; i < myParts.Count; i++) {
				MeshAnimator part = myParts[i].mySequencePart as MeshAnimator;
				if (part != null) {
          part.setEnabled(setEnabled);
        }
			}
      if (!GameContext.nogui() && BaseObject.isTechPartType(myPartType)) {
        rendererHolder.Enabled = false;
      } else{
			  rendererHolder.Enabled = setEnabled;
      }
			BaseObject shadow = getShadow();
			if (shadow != null) {
				shadow.setEnabled(setEnabled);
			}
			setActive(setEnabled);
	}

	public BaseObject? getShadow() {
		return myShadow;
	}
  /// <summary>
  /// Reads one JSON sequence. "name/N" with an integer N becomes a camera variant stored in the
  /// original sequence's myCameras and shares its index. Any other name is registered as a sequence
  /// of its own. The composite frame count comes from the base animator when it has one, otherwise
  /// from "compositeFrameCount".
  /// </summary>
  private Sequence processSequenceUnSerializing(JsonSerializer sequenceData, Str sequenceName) {
    var sequence = new Sequence();
    sequence.myIndex = mySequenceIndexDuringSerialization;
    sequence.isOriginalSequence = sequenceData.getBool("isOriginalSequence");
    sequence.isFlippedSequence = sequenceData.getBool("isFlippedSequence");
    sequence.myCopyCamera = sequenceData.getInt("CopyCamera", -1);

    int framesCount = 0;
    bool isCalculatingFrameCountNeeded = true;
    if (!myIsImported) {
      var baseAnimator = getBaseAnimator();
      if (baseAnimator != null) {
        var sequenceFromBaseAnimator = baseAnimator.getSequence(sequenceName);
        if (sequenceFromBaseAnimator != null) {
          framesCount = sequenceFromBaseAnimator.myFramesCountForComposite;
          if(framesCount != 0) {
            sequence.myFramesCountForComposite = framesCount;
            isCalculatingFrameCountNeeded = false;
          }
        }
      }
    }
    if (isCalculatingFrameCountNeeded || myIsImported) {
      framesCount = sequenceData.getInt("compositeFrameCount", 0);
      if (framesCount != 0) {
        sequence.myFramesCountForComposite = framesCount;
      }
    }
    
    
    // The first variant for a name creates a placeholder original at the next index, with FPS read
    // from this variant's data; the variant itself is not registered and keeps the raw name in
    // myCameraNames.
    var sequenceNameParts = sequenceName.split('/');
    if (sequenceNameParts.Length == 2) {
      var currentCameraIndex = parseCamera(sequenceNameParts[1]);
      if (currentCameraIndex >= 0) {
        var rawSequenceName = sequenceName;
        sequenceName = sequenceNameParts[0];
        var originalSequence = mySequencesMap[sequenceName];
        if (originalSequence == null) {
          originalSequence = new Sequence();
          originalSequence.myIndex = mySequenceIndexDuringSerialization;
          if (framesCount != 0) {
            originalSequence.myFramesCountForComposite = framesCount;
          }
          readFPS(sequenceName, originalSequence, sequenceData);
          registerSequence(originalSequence, sequenceName);
        }
        sequence.myIndex = originalSequence.myIndex;
        if (framesCount != 0) {
          sequence.myFramesCountForComposite = framesCount;
        }
        if (originalSequence.myCameras == null) {
          originalSequence.myCameras = new ItemList<Sequence>(8);
          originalSequence.myCameraNames = new ItemList<Str>(8);
        }
        originalSequence.myCameras.put(currentCameraIndex, sequence);
        originalSequence.myCameraNames.put(currentCameraIndex, rawSequenceName);
        readFrames(sequence, sequenceData);
        readFPS(sequenceName, sequence, sequenceData);
        return sequence;
      }
      readFrames(sequence, sequenceData);
      readFPS(sequenceName, sequence, sequenceData);
    } else {
      readFrames(sequence, sequenceData);
      readFPS(sequenceName, sequence, sequenceData);
    }

    registerSequence(sequence, sequenceName);
    return sequence;
  }
  
  /// <summary>
  /// Writes the sequence into all three lookups at the loading counter and advances it; the idle
  /// name sets both the default and idle indexes.
  /// </summary>
  private void registerSequence(Sequence sequence, Str sequenceName) {
    mySequences.put(mySequenceIndexDuringSerialization, sequence);
    mySequencesNames.put(mySequenceIndexDuringSerialization, sequenceName);
    mySequencesMap.Put(sequenceName, sequence);
    if (sequenceName == SystemStrings.str_idle0) {
      myDefaultSequence = mySequenceIndexDuringSerialization;
      myIdleSequence = mySequenceIndexDuringSerialization;
    }
    mySequenceIndexDuringSerialization ++;
  }

  /// <returns>True id processed and it is part.</returns>
  private bool processPartUnSerializing(JsonSerializer sequenceData, Str sequenceName) {
    var underscorePosIndex = StringUtils.indexOfLastCapitalLetter(sequenceName.String, 0);
    if (underscorePosIndex != -1) {
      if (sequenceName.String.Contains("New")) {
        var sequence = processSequenceUnSerializing(sequenceData, sequenceName);
        // Looking the result up by index maps a camera variant back to its original entry, so each
        // transition is listed once however many cameras it has.
        sequence = mySequences.at(sequence.myIndex);
        if (!myNewSequences.Contains(sequence)) {
          sequence.mainSequenceName = Str.create(sequenceName.String.Substring(0, underscorePosIndex));
          myNewSequences.Add(sequence);
        }
        return true;
      }
      if (sequenceName.String.Contains("In")) {
        var sequence = processSequenceUnSerializing(sequenceData, sequenceName);
        sequence = mySequences.at(sequence.myIndex);
        if (!myInSequences.Contains(sequence)) {
          sequence.mainSequenceName = Str.create(sequenceName.String.Substring(0, underscorePosIndex));
          myInSequences.Add(sequence);
        }
        return true;
      }
      if (sequenceName.String.Contains("Del")) {
        var sequence = processSequenceUnSerializing(sequenceData, sequenceName);
        sequence = mySequences.at(sequence.myIndex);
        if (!myDelSequences.Contains(sequence)) {
          sequence.mainSequenceName = Str.create(sequenceName.String.Substring(0, underscorePosIndex));
          myDelSequences.Add(sequence);
        }
        return true;
      }
      if (sequenceName.String.Contains("Out")) {
        var sequence = processSequenceUnSerializing(sequenceData, sequenceName);
        sequence = mySequences.at(sequence.myIndex);
        if (!myOutSequences.Contains(sequence)) {
          sequence.mainSequenceName = Str.create(sequenceName.String.Substring(0, underscorePosIndex));
          myOutSequences.Add(sequence);
        }
        return true;
      }
      return false;
    }
    return false;
  }

  /// <summary>
  /// Writes the current sequence name only when it differs from the default. Multiline writes
  /// non-default sizes plus all four arrays, with "myUVX"/"myUVY" holding InputUVx/InputUVy; FOW
  /// writes each color layer as a float string.
  /// </summary>
  public override void serializeExtra(JsonSerializer serializer) {
    var sequenceName = getCurrentSequenceName();
    if (sequenceName != getSequenceName(getDefaultSequence())) {
      serializer.add("sequenceName", sequenceName);
    }
    switch (myMode) {
      case Mode.Multiline:
        serializer.add("isMultiline", true);
        if (size_x != 3) {
          serializer.add("size_x", size_x);
        }
        if (size_y != 3) {
          serializer.add("size_y", size_y);
        }
        if (myWidth != 1.0f) {
          serializer.add("Width", myWidth);
        }
        if (myHeight != 1.0f) {
          serializer.add("Height", myHeight);
        }
        string floatsCombined = SerializerHelper.stringFromArray(myWidths);
        serializer.add("myWidths", floatsCombined);
        floatsCombined = SerializerHelper.stringFromArray(myHeights);
        serializer.add("myHeights", floatsCombined);
        floatsCombined = SerializerHelper.stringFromArray(InputUVx);
        serializer.add("myUVX", floatsCombined);
        floatsCombined = SerializerHelper.stringFromArray(InputUVy);
        serializer.add("myUVY", floatsCombined);
        break;
      case Mode.FOW:
        serializer.add("isFOW", true);
        var fowLayers = serializer.addArray("fowLayers"); 
        for (var i = 0; i < getFOWColorLayersCount(); i++) {
          var keyFrameData = fowLayers.addItem();
          floatsCombined = SerializerHelper.stringFromArray(myColorLayers[i]);
          keyFrameData.add("floats", floatsCombined);
        }
        break;
    }
  }
  
  /// <summary>
  /// Applies per-instance extras after loading: a forced switch to the saved or default sequence,
  /// the camera (saved or first original/flipped variant) and min/max size. It then sets up
  /// Multiline, FOW or tint if present.
  /// </summary>
  public override void unSerializeExtra(JsonSerializer serializer) {
    var sequenceName = serializer.getStr("sequenceName");

    if (!Str.isNullOrEmpty(sequenceName)) {
      setSequence(sequenceName, SequenceSwitchType.Force);
    } else {
      setSequence(getDefaultSequence(), SequenceSwitchType.Force);
    }
    
    int folderSourcecameraIndex = serializer.getInt("camera", -1);
    if (folderSourcecameraIndex == -1) {
      folderSourcecameraIndex = tryGetOriginalCamera();
    }
    EntityUtils.setCamera(getEntity(), folderSourcecameraIndex);
    setMinMaxSize(
        serializer.getFloat("minWidth", -1.0f),
        serializer.getFloat("minHeight", -1.0f),
        serializer.getFloat("maxWidth", -1.0f),
        serializer.getFloat("maxHeight", -1.0f));
    // Missing Multiline arrays default to the frame split into halves: a frame 2 wide gives widths
    // [0, 1, 0, 1] and UVs [0, 0.5, 0.5, 1]. UVs are installed before _sys_setMultilineInfo, which
    // sizes its UV buffers from them.
    if (serializer.getBool("isMultiline")) {
      setFrame(0);
      size_x = serializer.getInt("size_x", 3);
      size_y = serializer.getInt("size_y", 3);
      var frameSizes = myCurrentSequence.myFrames[0].mySize;
      var width = serializer.getFloat("Width", frameSizes.x);
      var height = serializer.getFloat("Height", frameSizes.y);
                    
      var widthsString = serializer.getString("myWidths", "");
      if (string.IsNullOrEmpty(widthsString)) {
      myWidths = new[] { 0.0f, frameSizes.x / 2.0f, 0.0f, frameSizes.x / 2.0f };
      } else {
        myWidths = SerializerHelper.floatArrayFromString(widthsString);
      }
      var heightsString = serializer.getString("myHeights", "");
      if (string.IsNullOrEmpty(heightsString)) {
        myHeights = new[] { 0.0f, frameSizes.y / 2.0f, 0.0f, frameSizes.y / 2.0f };
      } else {
        myHeights = SerializerHelper.floatArrayFromString(heightsString);
      }
      var uvxString = serializer.getString("myUVX", "");
      float[] uvxArray;
      if (string.IsNullOrEmpty(uvxString)) {
        uvxArray = getUVArray(myWidths, frameSizes.x);
      } else {
        uvxArray = SerializerHelper.floatArrayFromString(uvxString);
      }
      var uvyString = serializer.getString("myUVY", "");
      float[] uvyArray;
      if (string.IsNullOrEmpty(uvyString)) {
        uvyArray = getUVArray(myHeights, frameSizes.y);
      } else {
        uvyArray = SerializerHelper.floatArrayFromString(uvyString);
      }
      _sys_setMultilineUVs(uvxArray, uvyArray);
      _sys_setMultilineInfo(myWidths, myHeights);
      _sys_setMode(Mode.Multiline);
      setWindowWidth(width);
      setWindowHeight(height);
      applyModifications();
    }

    // FOW needs its grid and color buffer before any layer is applied; only the first stored layer
    // is shown here.
    if (serializer.getBool("isFOW")) {
      _sys_setMode(Mode.FOW);
      _sys_setFOWInfo();

      var fowLayers = serializer.getJsonSerializerArray("fowLayers");
      for (var i = 0; i < fowLayers.size(); i++) {
        var floatsLine = fowLayers.getItem(i).getString("floats", "");
        var layer = SerializerHelper.floatArrayFromString(floatsLine);
        getColorLayers().Add(layer);
      }
      if (getColorLayers().Count > 0) {
        processFOW(getColorLayers()[0]);
      }
    }

    if (serializer.getBool("isTint")) {
      float redTint = serializer.getFloat("redTint", 1.0f);
      float greenTint = serializer.getFloat("greenTint", 1.0f);
      float blueTint = serializer.getFloat("blueTint", 1.0f);
      float tintValue = serializer.getFloat("tint", 0.0f);
      RGBT = new Vector4(redTint, greenTint, blueTint, tintValue);
      updateShader();
    }
  }

  /// <summary>
  /// Turns cell sizes into UV fractions: 0, then the first edge, then for each middle entry 1 minus
  /// the share of all later cells, then 1. Sizes [0, 0.5, 1, 0.5] over 2 give [0, 0.25, 0.75, 1].
  /// </summary>
  private float[] getUVArray(float[] sizes, float totalSize) {
    var result = new ItemList<float>(sizes.Length);
    var max = sizes.Length - 1;
    result.add(0.0f);
    result.add(sizes[1] / totalSize);
    for (var i = 2; i < max; i++) {
      var value = 1.0f;
      for (var j = i + 1; j <= max; j++) {
        value -= sizes[j] / totalSize;
      }
      result.add(value);
    }
    result.add(1.0f);
    return result.asArray();
  }

  /// <summary>
  /// Reveals vertices: each layer value is raised to at least coeff and then only ever lowers the
  /// current alpha. A layer value of 0.2 with coeff 0.5 on an opaque vertex leaves it about half
  /// transparent. An invalid index is logged and ignored.
  /// </summary>
  public void clearFOWLayer(int index, float coeff) {
    if (index == -1 || index >= getColorLayers().Count) {
        Debug.LogError("FOW indexOutOfBounds: " + index + " count = " + getColorLayers().Count);
        return;
    }
    var colors = getFOWColorsBuffer();
    var layer = getColorLayers()[index];
    for (var i = 0; i < layer.Length; i++) {
      var t = layer[i];
      if (t < coeff) {
        t = coeff;
      }
      var cur = colors[i].a / 255.0f;
      if (t < cur) {
        colors[i] = new Color(0, 0, 0, t);
      }
    }
    myMesh.colors32 = colors;
  }

  /// <summary>
  /// Vertices with alpha below 1 are set to black with that alpha, the rest keep their color; a
  /// collider is added and registered for hover afterwards.
  /// </summary>
  public void processFOW(float[] alphas) {
    var colors = getFOWColorsBuffer();
    for (var i = 0; i < alphas.Length; i++) {
      var alpha = alphas[i];
      if (alpha < 1.0f) {
        colors[i] = new Color(0, 0, 0, alpha);
      }
    }
    myMesh.colors32 = colors;
    addCollider();
    registerHoverCollider(getCollider());
  }

  /// <summary>
  /// Window animators report the stored bounds, since their size is set through setMaxAABB rather
  /// than measured.
  /// </summary>
  public override Bounds calculateMaxAABB()
  {
    if (myMode == Mode.Window)
    {
      // static size
      return getMaxAABB();
    }
    else
    {
      return base.calculateMaxAABB();
    }
  }
  
  /// <summary>
  /// Full rebuild from a registry entry. It clears the sequence lookups and reads mode flags, then
  /// builds parts, bounds polygons and slots, then sequences, mesh, material and texture. Extras,
  /// bounds, force-up cleanup and layouts come last, each needing the parts and sequences created
  /// before it.
  /// </summary>
  public override void unSerialize(JsonSerializer serializer) {
    myCurrentSequence = null;
    myNewSequences.Clear();
    myDelSequences.Clear();
    myInSequences.Clear();
    myOutSequences.Clear();
    mySequenceIndexDuringSerialization = 0;
    mySequencesNames.clear();
    mySequences.clear();
    mySequencesMap.Clear();
    name = getName().String;
    var jsonSerializer = serializer;
    _sys_setCompositeFromInit(jsonSerializer.getBool("composite"));
    _sys_setImported(jsonSerializer.getBool("import"));
    if (jsonSerializer.getBool("window")) {
      _sys_setMode(Mode.Window);
    }

    myHasBase = jsonSerializer.getString("base") != null;
    var parts = jsonSerializer.getJsonSerializerArray("parts");
    if (parts != null) {
      for (var i = 0; i < parts.size(); i++) {
        var partData = parts.getItem(i);
        var partTypeString = partData.getStr("partType");
        PartTypeEnum partTypeEnum = PartTypeEnum.normal;
        if (!Str.isNullOrEmpty(partTypeString)) {
          // An unknown part type is reported to the error manager and the part loads as a normal
          // part.
          try {
            partTypeEnum = (PartTypeEnum) Enum.Parse(typeof(PartTypeEnum), partTypeString.String);
          } catch (Exception e) {
            GameContext.errorManager.addException(e, partTypeString + " несуществующий тип парта в аниматоре " + getName(),
            "Нужно поправить тип парта в MA файле");
          }
        }
        // Decoration animators skip tech parts such as bounds and hotzones, except in nogui runs.
        if (!myIsDecor || GameContext.nogui() || !isTechPartType(partTypeEnum)) { // filter decorations
          var partName = partData.getStr("name");
          BaseObject part;
          // The base part is built from the embedded "baseJson" with its own animation updates
          // disabled; a missing "baseJson" gives a stub animator instead.
          if (myHasBase && myName == partName) {
            var baseData = jsonSerializer.getObject("baseJson");
            if (baseData != null) {
              part = AnimatorRegistry.createFromJson<BaseObject>(baseData, DeltaTimeUpdaterComponent.GameplayTime(), false, null, null, null, true, false);
              var timeProviderComponent = part.getEntity().getComponent<AnimationComponent>(AnimationComponent.index);
              if (timeProviderComponent != null) {
                timeProviderComponent.SetUpdateEnabled(false);
              }
            } else {
              part = createErrorAnimator(partName);
            } 
          } else {
            part = AnimatorRegistry.createFromJson<BaseObject>(partData.getStr("name"), DeltaTimeUpdaterComponent.GameplayTime(), false, null, null, partData, true, false);
          }
          var localPos = new Vector3 (
            partData.getFloatRounded2("x"),
            partData.getFloatRounded2("y"),
            partData.getFloat("z")
          );
          var ignoreParentSequenceAndCameraChanges = partData.getBool("ignoreParentSequenceAndCameraChanges");
          // Parts loaded from JSON are always added as independent, so they follow sequence
          // switches by name.
          addPart(partData.getStr("partName", Str.create("part")), 
            part, localPos, partTypeEnum,  
            true, 
            ignoreParentSequenceAndCameraChanges);
          part.IgnoredChildForResize = partData.getBool("IgnoredChildForResize");
          part.NeedRepack = partData.getBool("NeedRepack", true); 
          var transformData = part.TransformDataComponent;
          transformData.SetScale(partData.getFloat("scaleX", 1.0f), partData.getFloat("scaleY", 1.0f));
          transformData.SetXYAngle(partData.getFloat("angle", 0.0f));
          var mp = part as MeshAnimator;
          if (mp != null) {
            var sn = partData.getStr("sequence");
            if (!Str.isNullOrEmpty(sn)) {
              // NOTE: передавать в setSequence false нельзя! нужно дождаться инишнем анимации родительской, поставить ей 2 фрейм(так лагает на сервере) например, а потом уже
              // дожидаться инишнем своей анимации и переходить на нужную.
              mp.setSequence(sn, SequenceSwitchType.Force);
            }
          }
				  var prevW = partData.getFloat("myWindowWidth", -1);
				  if (prevW != -1) {
					  part.setWindowWidth(prevW);
				  }
				  var prevH = partData.getFloat("myWindowHeight", -1);
				  if (prevH != -1) {
					  part.setWindowHeight(prevH);
				  }
          var tweenAnimData = partData.getObject("tweenAnimData");
          if (tweenAnimData != null) {
            transformData.GetTweenAnim().unSerialize(tweenAnimData);
            transformData.SetUseTweenAnim(true);
            transformData.SetAutoUpdate(true);
            transformData.PlayTween();
          }
        }
      }
    }
    // filter decorations
    if (!myIsPart) {
      if (!myIsDecor || GameContext.nogui()) {
        addPartsFromBoundsRegistry();
        var slotsRegistry = AnimatorRegistry.getSlotsRegistry(getName().String);
        if (slotsRegistry != null) {
          var itemsCount = slotsRegistry.itemsCount();
          for (var i = 0; i < itemsCount; i++) {
            var item = slotsRegistry.getItem(i);
            mySlotsHolder.addBoundsRegistryItem(item);
          }
        }
      }
    }
    unserializeSequences(serializer);
    if (myMesh == null) {
      myMesh = MeshUtils.getMesh();
    }
    myMesh.name = myName.String;
    // A single-quad mesh is created; its vertices stay zero until a frame is copied in.
    createMesh(1);
    // The material is allocated before the texture is set, since setTexture needs it.
    rendererHolder.allocMaterial(myName.String, ni.utils.material.MaterialUtils.shaderHSBA); // material have to alloc before setting texture2d
    var resName = serializer.getStr("atlas");
    if (!Str.isNullOrEmpty(resName)) {
      var res = GameContext.resourceManager.Load<Texture>(resName);
      if (res != null) {
        res.Asset().name = resName.String;
        rendererHolder.setTexture(res.Asset());
      }
    }
    updateShader();
    if (_sys_getViewObject().GetComponent<MeshFilter>() ==
      null) {
      _sys_getViewObject().AddComponent<MeshFilter>();
    }
    _sys_getViewObject().GetComponent<MeshFilter>().mesh = myMesh;
    
    // Window animators dispatch events to children, start at frame 0 of the idle sequence and bind
    // each part's calc vars to themselves.
    if (myMode == Mode.Window) {
      DispatchChildren = true;
      setSequence(SystemStrings.str_idle0);
      setFrame(0);
      for (var i = 0; i < myParts.Count; i++) {
        var part = myParts[i].mySequencePart;
        part.setCalcVars(this);
        part.drawGizmos(Color.blue);
      }
    }
    unSerializeExtra(serializer);
    tryUnSerializeBounds(jsonSerializer);
    // Force-up parts must not be moved in depth by keyframes, so any Z parameters aimed at them
    // are removed from every sequence and camera variant.
    if (myForceUpParts != null) {
      for (var j = 0; j < mySequences.size(); j++) {
        if (mySequences.at(j).myCameras != null) {
          for (var i = 0; i < mySequences.at(j).myCameras.size(); i++) {
            if (mySequences.at(j).myCameras.at(i) != null) {
              removeZFromKeyFrames(mySequences.at(j).myCameras.at(i).myKeyFrames);
            }
          }
        } else {
          removeZFromKeyFrames(mySequences.at(j).myKeyFrames);
        }
      }
    }
    unserializeLayout(jsonSerializer, false);
    unserializeLayout(jsonSerializer, true);

    IgnoredChildForResize = serializer.getBool("IgnoredChildForResize");
    NeedRepack = serializer.getBool("NeedRepack", true);
    if (myMode == Mode.Window) {
      layout();
    }
  }

  public BaseObject? getSlotByName(Str slotName) {
	  return mySlotsHolder.getAnchorByName(slotName);
  }

  /// <summary>
  /// Old "layouts" and "tailLayouts" keys are removed first so the arrays are rewritten rather than
  /// appended to.
  /// </summary>
  public void serializeLayouts(JsonSerializer jsonSerializer) {
    jsonSerializer.remove("layouts");
    jsonSerializer.remove("tailLayouts");
    serializeLayout(jsonSerializer, false);
    serializeLayout(jsonSerializer, true);
  }

  /// <summary>
  /// Same-size constraints are sorted first. The animator itself is written as "$parent", and other
  /// objects by their GameObject name, which addPart sets to the part name that unserializeLayout
  /// looks up.
  /// </summary>
  void serializeLayout(JsonSerializer serializer, bool tailLayout) {
		var lcs = tailLayout? getTailLayouts(false) : getLayouts(false);
		if (lcs == null || lcs.Count == 0) {
			return;
		}
		QuickSorter.Sort(lcs, 0, lcs.Count, myLayoutComparer);
		var layoutsSerializer = serializer.addArray(tailLayout? "tailLayouts" : "layouts");
		for (int i = 0; i < lcs.Count; i++) {
			var item = layoutsSerializer.addItem();
			if (lcs[i].What.Equals(this)) {
				item.add("what", "$parent");
			} else {
				item.add("what", lcs[i].What.name);
			}
			if (lcs[i].Relative.Equals(this)) {
				item.add("relative", "$parent");
			} else {
				item.add("relative", lcs[i].Relative.name);
			}
			lcs[i].serialize(item);
		}
	}

	/// <summary>
	/// An empty name or "$parent" means this animator; a name with no matching part is logged and
	/// the layout skipped. Each added layout asks for a repack.
	/// </summary>
	void unserializeLayout(JsonSerializer jsonSerializer, bool tailLayout) {
    var pa = jsonSerializer.getJsonSerializerArray(tailLayout? "tailLayouts" : "layouts");
    if (pa != null) {
      for (var i = 0; i < pa.size(); i++) {
        var item = pa.getItem(i);
        var whatName = item.getStr("what");
        BaseObject what;
        if (Str.isNullOrEmpty(whatName) || whatName.String == "$parent") {
          what = this;
        } else {
          what = getPart(whatName);
        }
        if (what == null) {
          GameContext.GetLogger()?.Log("Cannot find part = " + whatName + " for MA: " + getName());
          continue;
        }
        var relativeName = item.getStr("relative");
        BaseObject relative;
        if (Str.isNullOrEmpty(relativeName) || relativeName.String == "$parent") {
          relative = this;
        } else {
          relative = getPart(relativeName);
        }
        if (relative == null) {
          GameContext.GetLogger()?.Log("Cannot find part = " + relativeName + " for MA: " + getName());
          continue;
        }
			  var layout = Layout.create(what, relative, item);
        if (tailLayout) {
          addTailLayout(layout);
        } else {
          addLayout(layout);
        }
			  myNeedRepack = true;
      }
    }
  }
  
  /// <summary>
  /// Any of the four keys sets the max bounds, with missing ones taken as 0; without them the base
  /// calculation runs instead.
  /// </summary>
  void tryUnSerializeBounds(JsonSerializer mainSerializer) {
    var hasMinX = mainSerializer._getFloat("minX", out var minX, 0f);
    var hasMinY = mainSerializer._getFloat("minY", out var minY, 0f);
    var hasMaxX = mainSerializer._getFloat("maxX", out var maxX, 0f);
    var hasMaxY = mainSerializer._getFloat("maxY", out var maxY, 0f);
    if (hasMinX || hasMinY || hasMaxX || hasMaxY) {
      Bounds bounds;
      bounds= new Bounds();
      bounds.min = new Vector3(minX, minY, 0);
      bounds.max = new Vector3(maxX, maxY, 0);
      setMaxAABB(bounds);
      return;
    }
    base.calculateMaxAABB();
  }

  /// <summary>
  /// Builds a polygon from the white pixel sprite, named "&lt;animator name&gt;$&lt;type&gt;" and
  /// colored by type, then adds it as a part at the given depth.
  /// </summary>
  PolygonPart createPolygonPart(PartTypeEnum partTypeEnum, float z)
  {
    var newPolygon = PolygonPartClass.build(SystemStrings.strsyswhitepixel, false);
    var newPolygonName = generatePolygonName(partTypeEnum);
    newPolygon.name = newPolygonName.String;
    newPolygon.setName(newPolygonName);
    newPolygon.setSequence(0, SequenceSwitchType.Normal);
    newPolygon.RGBT = BoundsPolygonUtils.getColorByMode(partTypeEnum);
    newPolygon.updateShader();
    addPart(newPolygonName, newPolygon, new Vector3(0.0f, 0.0f, z), partTypeEnum);
    return newPolygon;
  }

  /// <summary>
  /// Existing bounds, blocker and hotzone parts are removed and destroyed, then one polygon per
  /// type is created on first need and receives every registry item of that type. The small z
  /// offsets keep the three polygons on separate depths.
  /// </summary>
  private void addPartsFromBoundsRegistry() {
    var boundsRegistry = AnimatorRegistry.getBoundsRegistry(getName().String);
    if (boundsRegistry != null) {
      var currentBoundsPart = getPart(PartTypeEnum.bounds);
      if (currentBoundsPart != null) {
        removePart(currentBoundsPart);
        currentBoundsPart.destroy();
      }
      var currentBlockerBoundsPart = getPart(PartTypeEnum.blockerBounds);
      if (currentBlockerBoundsPart != null) {
        removePart(currentBlockerBoundsPart);
        currentBlockerBoundsPart.destroy();
      }
      var currentHotZonePart = getPart(PartTypeEnum.hotzone);
      if (currentHotZonePart != null) {
        removePart(currentHotZonePart);
        currentHotZonePart.destroy();
      }
      var itemsCount = boundsRegistry.itemsCount();
      for (var i = 0; i < itemsCount; i++) {
        var item = boundsRegistry.getItem(i);
        var partType = item.getPartType();
        switch (partType) {
          case PartTypeEnum.hotzone:
            if (myHotZone == null) {
              myHotZone = createPolygonPart(partType, 0.0001f);
            }
            myHotZone.addBoundsRegistryItem(item);
            break;
          case PartTypeEnum.bounds:
            if (myBounds == null) {
              myBounds = createPolygonPart(partType, 0.0002f);
            }
            myBounds.addBoundsRegistryItem(item);
            break;
          case PartTypeEnum.blockerBounds:
            if (myBlockerBounds == null) {
              myBlockerBounds = createPolygonPart(partType, 0.0003f);
            }
            myBlockerBounds.addBoundsRegistryItem(item);
            break;
        }
      }
    }
  }
  
  Str generatePolygonName(PartTypeEnum partTypeEnum) {
    return Str.create(getName() + "$" + partTypeEnum.ToString());
  }
	
  /// <summary>
  /// Transition sequences are handled first, and the plain new and delete sequences are held back
  /// until after all others, so they get the last indices. Every transition is then linked to its
  /// main sequence, which is created empty (30 fps, no frames) when missing.
  /// </summary>
  private void unserializeSequences(JsonSerializer serializer) {
    JsonSerializer? newSerializer = null;
    JsonSerializer? delSerializer = null;

    var sequencesSerializer = serializer.getJsonSerializerArray("sequences");
    if (sequencesSerializer != null) {
      for (var i = 0; i < sequencesSerializer.size(); i++) {
        var sequenceData = sequencesSerializer.getItem(i);
        var sequenceName = sequenceData.getStr("name");

        if (!processPartUnSerializing(sequenceData, sequenceName)) {
          if (sequenceName == AnimatorRegistry.str_new) {
            newSerializer = sequenceData;
          } else if (sequenceName == AnimatorRegistry.str_del) {
            delSerializer = sequenceData;
          } else {
            processSequenceUnSerializing(sequenceData, sequenceName);
          }
        }
      }
    }

    if (newSerializer != null) {
      processSequenceUnSerializing(newSerializer, newSerializer.getStr("name"));
    }

    if (delSerializer != null) {
			processSequenceUnSerializing(delSerializer, delSerializer.getStr("name"));
    }

    for (var i = 0; i < myNewSequences.Count; i++) {
      var newSequence = myNewSequences[i];
      var sequence = getSequence(newSequence.mainSequenceName);
      if (sequence == null) {
        sequence = new Sequence();
        sequence.myIndex = mySequenceIndexDuringSerialization;
        sequence.myFPS = 30;
        sequence.myFrames = NO_FRAMES;
        registerSequence(sequence, newSequence.mainSequenceName);
      }
      sequence.newSequence = newSequence;
      newSequence.mainSequence = sequence;
      // The main name is replaced by the name actually registered, so later lookups by
      // mainSequenceName match exactly.
      newSequence.mainSequenceName = getSequenceName(sequence.myIndex);
    }

    for (var i = 0; i < myDelSequences.Count; i++) {
      var outSequence = myDelSequences[i];
      var sequence = getSequence(outSequence.mainSequenceName);
      if (sequence == null) {
        sequence = new Sequence();
        sequence.myIndex = mySequenceIndexDuringSerialization;
        sequence.myFPS = 30;
        sequence.myFrames = NO_FRAMES;
        registerSequence(sequence, outSequence.mainSequenceName);
      }
      sequence.delSequence = outSequence;
      outSequence.mainSequence = sequence;
      outSequence.mainSequenceName = getSequenceName(sequence.myIndex);
    }

    for (var i = 0; i < myInSequences.Count; i++) {
      var inSequence = myInSequences[i];
      var sequence = getSequence(inSequence.mainSequenceName);
      if (sequence == null) {
        sequence = new Sequence();
        sequence.myIndex = mySequenceIndexDuringSerialization;
        sequence.myFPS = 30;
        sequence.myFrames = NO_FRAMES;
        registerSequence(sequence, inSequence.mainSequenceName);
      }
      sequence.inSequence = inSequence;
      inSequence.mainSequence = sequence;
      inSequence.mainSequenceName = getSequenceName(sequence.myIndex);
    }
    for (var i = 0; i < myOutSequences.Count; i++) {
      var outSequence = myOutSequences[i];
      var sequence = getSequence(outSequence.mainSequenceName);
      if (sequence == null) {
        sequence = new Sequence();
        sequence.myIndex = mySequenceIndexDuringSerialization;
        sequence.myFPS = 30;
        sequence.myFrames = NO_FRAMES;
        registerSequence(sequence, outSequence.mainSequenceName);
      }
      sequence.outSequence = outSequence;
      outSequence.mainSequence = sequence;
      outSequence.mainSequenceName = getSequenceName(sequence.myIndex);
    }
  }

  void _sys_setImported(bool isImported) {
    myIsImported = isImported;
  }

/// <summary>
/// Выпилить Z_KF, если sequence на сервере бросили с Z значением
/// </summary>
  void removeZFromKeyFrames(ItemList<KeyFrame> keyFrames) {
    if (keyFrames != null) {
      for (var i = 0; i < keyFrames.size(); i++) {
        for (var j = 0; j < myForceUpParts.Count; j++) {
          if (keyFrames.at(i).myPartName == myForceUpParts[j].mySequenceName) {
            keyFrames.at(i).removeZKeyParameter();
          }
        }
      }
    }
  }

	/// <summary>
	/// Runs once per animator: removes every keyframe whose part name equals the shadow object's
	/// name, in each sequence or camera variant. The flag is set only when a sequence was visited.
	/// </summary>
	public void removeKeyFramesFromShadow() {
    if (isShadowKFsRemoved) {
      return;
    }
		if(myShadow != null) {
			for(int sequenceIndex = 0, sequenceLen = mySequences.size(); sequenceIndex < sequenceLen; sequenceIndex++) {
				Sequence sequence = mySequences.at(sequenceIndex);
				ItemList<Sequence> cameras = sequence.myCameras;
				if(cameras != null) {
					for(int cameraIndex = 0; cameraIndex < cameras.size(); cameraIndex++) {
						Sequence camSequence = cameras.at(cameraIndex);
						if(camSequence != null) {
							removeShadowKeyFrames(camSequence.myKeyFrames);
              isShadowKFsRemoved = true;
						}
					}
				} else {
					removeShadowKeyFrames(sequence.myKeyFrames);
          isShadowKFsRemoved = true;
        }
      }
		}
  }
	private void removeShadowKeyFrames(ItemList<KeyFrame> keyFrames){
    if(keyFrames != null) {
			for(var i = keyFrames.size() - 1; i >= 0; i--) {
				if(keyFrames.at(i).myPartName.String == myShadow.name) {
					keyFrames.remove(i);
				}
			}
		}
	}

	public Mesh getMesh() {
		return myMesh;
	}

	/// <summary>
	/// Builds numTiles quads of 4 vertices and 6 indices each, triangles (0,1,2) and (0,2,3); one
	/// tile gives 4 vertices and 6 indices. Vertices, normals and UVs start at zero.
	/// </summary>
	void createMesh(int numTiles) {
		var numTriangles = numTiles * 2 * 3;
		var numVertices = numTiles * 4;
		var vertices = new Vector3[numVertices];
		var normals = new Vector3[numVertices];
		var uv = new Vector2[numVertices];
		var triangles = new int[numTriangles];
		var index = 0;
		var indexX = 0;
		for (var i = 0; i < numTiles; i++) {
			triangles[0 + indexX] = 0 + index;
			triangles[1 + indexX] = 1 + index;
			triangles[2 + indexX] = 2 + index;
			triangles[3 + indexX] = 0 + index;
			triangles[4 + indexX] = 2 + index;
			triangles[5 + indexX] = 3 + index;
			index += 4;
			indexX += 6;
		}
		myMesh.Clear();
		myMesh.vertices = vertices;
		myVertices = vertices;
		myMesh.triangles = triangles;
		myMesh.normals = normals;
		myMesh.uv = uv;
    this.updateCollider();
	}

	public Mode getMode() {
		return myMode;
	}
	
	public void _sys_setMode(Mode mode) {
		myMode = mode;
	}

	public void _sys_showVertices() {
		for (int i = 0; i < myVertices.Length; i++) {
			Vector3 vertex = myVertices[i];
			Debug.LogError("vertex = " + vertex.ToString());
		}
		for (int i = 0; i < myMesh.uv.Length; i++) {
			Debug.LogError("myMesh.uv " + i + " = " + myMesh.uv[i].ToString());
		}
	}
	/// <summary>
	/// A grid of (widths.Length) × (heights.Length) vertices is numbered column by column, vertex x
	/// * numVerticesY + y. The default 3 × 3 cells give 16 vertices and 54 indices, and cell (0,0)
	/// uses 0, 1, 5 and 0, 5, 4. myUVX/myUVY take their length from the UV arrays set at call time.
	/// </summary>
	public void _sys_setMultilineInfo(float[] widths, float[] heights) {
		size_x = widths.Length - 1;
		size_y = heights.Length - 1;
		myWidths = widths;
		myHeights = heights;
		// myWidth and myHeight become the sums of the arrays, the grid's total size.
		myWidth = 0;
		myHeight = 0;
		for (int i = 0; i < myWidths.Length; i++) {
			myWidth += myWidths[i];
		}
		for (int i = 0; i < myHeights.Length; i++) {
			myHeight += myHeights[i];
		}
		
    myUVX = new float[myMultilineUVx.Length];
    myUVY = new float[myMultilineUVy.Length];
    int numTriangles = size_x * size_y * 2;
    myTriangles = new int[numTriangles * 3];

    int numVerticesX = myWidths.Length;
    int numVerticesY = myHeights.Length;
    int numVertices = numVerticesX * numVerticesY;

    myVertices = new Vector3[numVertices];
    myUV = new Vector2[numVertices];
    for (int x = 0; x < size_x; x++) {
      for (int y = 0; y < size_y; y++) {
        int index1 = (y * size_x + x) * 6;
        myTriangles[index1] = x * numVerticesY + y;
        myTriangles[index1 + 1] = x * numVerticesY + y + 1;
        myTriangles[index1 + 2] = x * numVerticesY + y + 1 + numVerticesY;
        myTriangles[index1 + 3] = x * numVerticesY + y;
        myTriangles[index1 + 4] = x * numVerticesY + y + 1 + numVerticesY;
        myTriangles[index1 + 5] = x * numVerticesY + y + numVerticesY;
      }
    }
  }

	/// <summary>
	/// Вызывать основной метод
	/// </summary>
  public void _sys_setFOWInfo() {
      var gridGenOptions = new GridMeshOneTexture();
      gridGenOptions.setMesh(myMesh);
      int numTilesW = FOW_RESOLUTION;
      int numTilesH = FOW_RESOLUTION;
      TransformDataComponent.ApplyChanges();
    
      float sizeX = TransformDataComponent.GetScaleX();
      float sizeY = TransformDataComponent.GetScaleY();
		  // The scale is divided out once here, for gW and gH, before they are passed to
		  // buildMesh.
		  var gW = getFrameWidth(TransformDataComponent) / sizeX / FOW_RESOLUTION;
		  var gH = getFrameHeight(TransformDataComponent) / sizeY / FOW_RESOLUTION;
      gridGenOptions.buildMesh(numTilesW, numTilesH, gW, gH, 0f);
      myVertices = myMesh.vertices;
      this.updateCollider();
      var currentFrame = myCurrentSequence.myFrames[CurFrameIndex];
			var unitWKeyFrame = currentFrame.myUVSize.x / FOW_RESOLUTION;
			var unitHKeyFrame = currentFrame.myUVSize.y / FOW_RESOLUTION;
      var meshUV = myMesh.uv;
      for (var y = 0; y < numTilesH + 1; y++) {
			  for (var x = 0; x < numTilesW + 1; x++) {
				  int index = y * (numTilesW + 1) + x;

          var newVal = new Vector2(unitWKeyFrame * x, 1 - (unitHKeyFrame * y));
          meshUV[index] = newVal;
        }
      }
			// The color buffer is created once, fully opaque black, and later kept when this runs
			// again.
			if (myColors == null) {
        myColors = new Color32[myMesh.vertexCount];
        for (var i = 0; i < myColors.Length; i++) {
					myColors[i] = Color.black;
				}
      }
      // Triangles are stored so testAlphaForHit can find the three vertices of a hit triangle.
      myTriangles = myMesh.triangles;
			myMesh.uv = meshUV;
      myMesh.RecalculateNormals();
      rendererHolder.useFOW = true;
      updateShader();
    }

    List<float[]>? getColorLayers() {
      myColorLayers ??= new List<float[]>();
      return myColorLayers;
		}

    /// <summary>
    /// A new layer is all 1.0, which processFOW leaves untouched and clearFOWLayer clamps to coeff.
    /// </summary>
    public void addFOWLayer() {
			var layer = new float[myMesh.vertexCount];
			for (var i = 0; i < layer.Length; i++) {
				layer[i] = 1.0f;
			}
			getColorLayers().Add(layer);
		}

		public void removeFOWLayer(int index) {
			getColorLayers().RemoveAt(index);
    }

    public Color32[] getFOWColorsBuffer() {
			return myColors;
    }

    public float[] getFOWColorLayer(int index) {
      return myColorLayers[index];
    }

    
    public int getFOWColorLayersCount() {
			return getColorLayers().Count;
    }

    /// <summary>
    /// Rebuilds the Multiline grid for the current frame. UVs are mapped into the frame's atlas
    /// rectangle starting at uv[0], with axes swapped and V running downward for rotated frames.
    /// Vertices are cumulative cell edges minus the pivot, so widths [0, 1, 3, 1] give x positions
    /// 0, 1, 4 and 5 before the pivot.
    /// </summary>
    private void updateMesh() {
      if (myMode != Mode.Multiline) {
        return;
      }
      // Entry 0 is forced to zero so the first vertex column sits exactly at the pivot offset.
      myWidths[0] = 0f;
      myHeights[0] = 0f;
      var widthsCount = myWidths.Length;
      var heightsCount = myHeights.Length;
	
	    var frame = myCurrentSequence.myFrames[CurFrameIndex];
	    var fs = frame.myUVSize;
	    var w = fs.x;
	    var h = fs.y;
      var startU = frame.uv[0].x;
      var startV = frame.uv[0].y;
      if (!frame.myRotated){
        for (var i = 0; i < myMultilineUVx.Length; i++) {
          myUVX[i] = myMultilineUVx[i] * w + startU;
        }
        for (var i = 0; i < myMultilineUVy.Length; i++) {
          myUVY[i] = myMultilineUVy[i] * h + startV;
        }
      } else{
        for (var i = 0; i < myMultilineUVx.Length; i++) {
          myUVX[i] = myMultilineUVy[i] * w + startU;
        }

        for (var i = 0; i < myMultilineUVy.Length; i++) {
          myUVY[i] = startV - myMultilineUVx[i] * h;
        }
      }
		
      var pivotX = frame.myPivot.x;
      var pivotY = frame.myPivot.y;

      var w1 = 0.0f;
      var h1 = 0.0f;
      var cur = 0;
      for (var i = 0; i < widthsCount; i++) {
        h1 = 0;
        w1 += myWidths[i];
        for (var j = 0; j < heightsCount; j++) {
          h1 += myHeights[j];
          myVertices[cur] = new Vector3(w1 - pivotX, h1 - pivotY, 0);
          if (!frame.myRotated){ 
            myUV[cur] = new Vector2(myUVX[i], myUVY[j]);
          } else {
            myUV[cur] = new Vector2(myUVX[j], myUVY[i]);
          }
          cur ++;
        }
      }
      myMesh.Clear();
      myMesh.vertices = myVertices;
      myMesh.triangles = myTriangles;
      myMesh.uv = myUV;
      // The totals are kept so onSetWindowWidth and onSetWindowHeight can compare the new size
      // against the current one.
      myWidth = w1;
      myHeight = h1;
      updateCollider();
    }

    /// <summary>
    /// The same arrays serve serialization (Input*) and mesh building (myMultiline*), so they stay
    /// identical.
    /// </summary>
    public void _sys_setMultilineUVs(float[] uvxArray, float[] uvyArray) {
      InputUVx = uvxArray;
      InputUVy = uvyArray;
      myMultilineUVx = uvxArray;
      myMultilineUVy = uvyArray;
    }
    
    public void setPartWidth(int index, float width) {
      myWidths[index] = width;
		}

		public void setPartHeight(int index, float height) {
			myHeights[index] = height;
		}

		public float getPartWidth(int index) {
			return myWidths[index];
		}

		public float getPartHeight(int index) {
			return myHeights[index];
		}

		public int getPartWidthCount() {
			return myWidths.Length;
		}

		public int getPartHeightCount() {
			return myHeights.Length;
		}

  /// <summary>
  /// Multiline and Window animators size their calc vars from layout bounds with scale removed and
  /// sign dropped. When a future parent is given, they also move onto its x,y, keeping their own z,
  /// and copy its absolute coordinates before the real reparent.
  /// </summary>
  public override void setCalcVars(BaseObject? futureParent= null) {
		if (myMode == Mode.Multiline || myMode == Mode.Window) {
			Bounds bounds = getBoundsForLayout();
			AlignmentHolder currentAH = getAlignmentHolder();
			float newW = (bounds.max.x - bounds.min.x) / TransformDataComponent.GetScaleX();
			if (newW < 0) { newW = -newW; }
			currentAH.getWidthCalcVar().setValue(newW);

			float newH = (bounds.max.y - bounds.min.y) / TransformDataComponent.GetScaleY();
			if (newH < 0) { newH = -newH; }
			currentAH.getHeightCalcVar().setValue(newH);
			
			if (futureParent != null) {
				// set local position for preventing blinking
				TransformDataComponent.ApplyChanges();
				var currentTransformPosition = transform.position;
				var parentTransformPosition = futureParent.transform.position;
				transform.position = new Vector3(parentTransformPosition.x, parentTransformPosition.y, currentTransformPosition.z);
				
				var futureParentAlignmentHolder = futureParent.getAlignmentHolder();
				currentAH.setAbsoluteX(futureParentAlignmentHolder.getAbsoluteX().asFloat());
				currentAH.setAbsoluteY(futureParentAlignmentHolder.getAbsoluteY().asFloat());
        TransformDataComponent.SetPosition(transform.localPosition);
			}
      return;
		}
		base.setCalcVars(futureParent);
	}
	
	/// <summary>
	/// Lays out the content, then sizes the window to content plus both edge cells: edges 0.2 and
	/// 0.3 around content 4 wide give 4.5.
	/// </summary>
	public void updateContentLayout() {
		if (myContentNeeLayout && myContent != null) {
			myContent.NeedRepack = true;
			myContent.layoutPreservingPosition();
			myContent.NeedRepack = false;
			
			var hw = myWidths[1] + myWidths[myWidths.Length - 1] + myContent.getWindowWidth();
			var hh = myHeights[1] + myHeights[myHeights.Length - 1] + myContent.getWindowHeight();
			setWindowWidth(hw);
			setWindowHeight(hh);
			applyModifications();
		}
	}
	
	/// <summary>
	/// Created once, sized to the window minus both edge cells (at least 0.0001), and anchored at
	/// (myWidths[1], -myHeights[1]) from the top left. Later calls only change the auto-resize
	/// flag.
	/// </summary>
	public BaseObject getMultilineContent(bool bAutoResize) {
		myContentNeeLayout = bAutoResize;
		if (myContent == null) {
			var horizontalCellWidthSum = myWidths[1] + myWidths[myWidths.Length - 1];
			var sw = getWindowWidth() - horizontalCellWidthSum;
			if (sw < 0.0001f) {
				sw = 0.0001f;
			}
			var verticalCellHeightSum = myHeights[1] + myHeights[myHeights.Length - 1];
			var sh = getWindowHeight() - verticalCellHeightSum;
			if (sh < 0.0001f) {
				sh = 0.0001f;
			}
			myContent = NIContainerClass.build("content", sw, sh);
			myContent.setWindowWidth(sw);
			myContent.setWindowHeight(sh);
			myContent.onObjectCreated();
			myContent.drawGizmos(Color.cyan);
			
			addChild(myContent);
			myContent.IgnoredChildForResize = true;
			myContent.NeedRepack = false;
			NeedInternalLayout = false;
			NeedRepack = false;
			Anchor.AlignLeftTop(myContent.getAlignmentHolder(), getAlignmentHolder(), myWidths[1], -myHeights[1], Anchor.LEFT_TOP);
    }
    return myContent;
  }

  /// <summary>
  /// Window mode moves the max bounds and vertices 0 and 1 to x = width. Other modes except
  /// Multiline rescale: an AABB 4 wide at scale 2 is 2 unscaled, so width 6 gives scale 3.
  /// Multiline only redistributes cells; the mesh changes in onApplyModifications.
  /// </summary>
  protected override void onSetWindowWidth(float width)
  {
    if (myMode == Mode.Window)
    {
      // static size
      var oldBounds = getMaxAABB();
      var newBounds = new Bounds();
      newBounds.min = new Vector3(0, oldBounds.min.y, 0);
      newBounds.max = new Vector3(width, 0, 0);
      setMaxAABB(newBounds);
      myVertices[0] = new Vector3(width, myVertices[0].y, myVertices[0].z);
      myVertices[1] = new Vector3(width, myVertices[1].y, myVertices[1].z);
      myMesh.vertices = myVertices;
      myMesh.RecalculateBounds();
      getAlignmentHolder().getWidthCalcVar().setValue(width);
    }
    else
    if (myMode != Mode.Multiline) {
      var maxAABB = calculateMaxAABB();
      var scaleX = (maxAABB.max.x - maxAABB.min.x) / TransformDataComponent.GetScaleX();
      TransformDataComponent.SetScale(width / scaleX, TransformDataComponent.GetScaleY());
      TransformDataComponent.ApplyChanges();
      getAlignmentHolder().getWidthCalcVar().setValue(width);
    } else {
      if (NIMathUtils.equal(myWidth, width)) {
        return;
      }
      // Middle cells are divided by (old middle total) / (new middle total): widths [0, 1, 2, 2,
      // 1] resized from 6 to 10 give a factor 0.5, so both middle cells become 4.
      var horizontalCellWidthSum = myWidths[1] + myWidths[myWidths.Length - 1];
      var surplusW = width - horizontalCellWidthSum;
      float coefW = 0;
      if (surplusW > 0) {
        coefW = (myWidth - horizontalCellWidthSum) / surplusW;
      }
      myWidth = width;
      // With no previous middle width or no surplus, the surplus is split evenly: [0, 1, 0, 1]
      // resized to 6 becomes [0, 1, 4, 1].
      if (NIMathUtils.zero(coefW)) {//если ширина экрана равна 0 или сжатия в минимальный размер, то равномерно распределяем размер
        coefW = surplusW / (myWidths.Length - 3);
        for (var i = 2; i < myWidths.Length - 1; i++) {
          myWidths[i] = coefW;
        }
      } else {
        for (var i = 2; i < myWidths.Length - 1; i++) {
          myWidths[i] /= coefW;
        }
      }
    }
  }

  /// <summary>
  /// Window mode keeps the top edge at y 0: vertices 0 and 3 move to y 0, vertices 1 and 2 to
  /// -height, and the bounds span -height to 0.
  /// </summary>
  protected override void onSetWindowHeight(float height)
  {
    if (myMode == Mode.Window)
    {
      // static size
      var oldBounds = getMaxAABB();
      var newBounds = new Bounds();
      newBounds.min = new Vector3(0, -height, 0);
      newBounds.max = new Vector3(oldBounds.max.x, 0, 0);
      setMaxAABB(newBounds);
      myVertices[0] = new Vector3(myVertices[0].x, 0, myVertices[0].z);
      myVertices[1] = new Vector3(myVertices[1].x, -height, myVertices[1].z);
      myVertices[2] = new Vector3(myVertices[2].x, -height, myVertices[2].z);
      myVertices[3] = new Vector3(myVertices[3].x, 0, myVertices[3].z);
      myMesh.vertices = myVertices;
      myMesh.RecalculateBounds();
      getAlignmentHolder().getHeightCalcVar().setValue(height);
    }
    else
    if (myMode != Mode.Multiline) {
      var maxAABB = calculateMaxAABB();
      var scaleY = (maxAABB.max.y - maxAABB.min.y) / TransformDataComponent.GetScaleY();
      TransformDataComponent.SetScale(TransformDataComponent.GetScaleX(), height / scaleY);
      TransformDataComponent.ApplyChanges();
      getAlignmentHolder().getHeightCalcVar().setValue(height);
    } else {
      if (NIMathUtils.equal(myHeight, height)) {
        return;
      }
      // Same proportional redistribution as the width case, applied to the middle rows.
      var verticalCellHeightSum = myHeights[1] + myHeights[myHeights.Length - 1];
      var surplusH = height - verticalCellHeightSum;
      float coefH = 0;
      if (surplusH > 0) {
        coefH = (myHeight - verticalCellHeightSum) / surplusH;
      }
      myHeight = height;
      if (NIMathUtils.zero(coefH)) {//если ширина экрана равна 0 или сжатия в минимальный размер, то равномерно распределяем размер
        coefH = surplusH / (myHeights.Length - 3);
        for (var i = 2; i < myHeights.Length - 1; i++) {
          myHeights[i] = coefH;
        }
      } else {
        for (var i = 2; i < myHeights.Length - 1; i++) {
          myHeights[i] /= coefH;
        }
      }
    }
  }

  protected override void absoluteWListener(CalcVar calcVar, float oldValue, float newValue)
  {
    setWindowWidth(newValue);
    applyModifications();
  }

  protected override void absoluteHListener(CalcVar calcVar, float oldValue, float newValue)
  {
    setWindowHeight(newValue);
    applyModifications();
  }

  /// <summary>
  /// Rebuilds the grid first, then resizes and re-anchors the content to the space between the edge
  /// cells unless the content is waiting for its own repack.
  /// </summary>
  protected override void onApplyModifications()
  {
    updateMesh();
    if(myContent != null && !myContent.NeedRepack) {
      var horizontalCellWidthSum = myWidths[1] + myWidths[myWidths.Length - 1];
      var surplusW = getWindowWidth() - horizontalCellWidthSum;   
      myContent.setWindowWidth(surplusW);
      var verticalCellHeightSum = myHeights[1] + myHeights[myHeights.Length - 1];
      var surplusH = getWindowHeight() - verticalCellHeightSum;
      myContent.setWindowHeight(surplusH);
      Anchor.AlignLeftTop(myContent.getAlignmentHolder(), getAlignmentHolder(), myWidths[1], -myHeights[1], Anchor.LEFT_TOP);
      myContent.layoutPreservingPosition();
    }
  }
  /// <summary>
  /// Back to the default sequence, which may play an in-animation, then identity transform, stopped
  /// playback, full alpha, no stencil and the Default layer.
  /// </summary>
  public override void reset()
  {
    setSequence(getDefaultSequence(), SequenceSwitchType.Normal);
    transform.localScale = Vector3.one;
    transform.localRotation = Quaternion.identity;
    TransformDataComponent.SetScale(1.0f, 1.0f);
    TransformDataComponent.SetXYAngle(0);
    calculateFrameAABB();
    var timeProvider = getEntity().getComponent<AnimationComponent>(AnimationComponent.index);
    if (timeProvider != null) {
      timeProvider.SetPlaying(false);
    }
    alpha = 1.0f;
    stencilMask = 0;
    stencilComp = 0;
    updateShader();
    gameObject.layer = LayerMask.NameToLayer("Default");
    base.reset();
  }

  protected override void onDestroyEvent() {
		MeshUtils.freeMesh(myMesh);
		base.onDestroyEvent();
	}

  public void _resetKeyFrames(Sequence sequence) {
		sequence._resetKeyFrames();
	}

  /// <summary>
  /// Starting sets the FPS first, using 30 when fps is not positive; stopping only pauses the
  /// animation component and keeps the FPS.
  /// </summary>
  public void playAnimation(bool isPlayAnimation, int fps= -1) {
		AnimationComponent timeProviderComponent = getEntity().getComponent<AnimationComponent>(AnimationComponent.index);
		if (isPlayAnimation) {
			if (fps > 0) {
				setCurrentSequenceFPS(fps);
			} else {
				setCurrentSequenceFPS(30);
			}
			if (timeProviderComponent != null) {
				timeProviderComponent.Play();
			}
		} else {
      if (timeProviderComponent != null) {
        timeProviderComponent.SetPlaying(false);
      }
    }
  }

  public Str getResName() {
    return myResName;
  }

  /// <summary>
  /// With a resource name the animator loads from the registry, or becomes a stub when the entry is
  /// missing. It then applies the configured name and settings and registers the name on its
  /// BlackboardComponent. Without one it just starts the default sequence.
  /// </summary>
  public override void onObjectCreated() {
    base.onObjectCreated();
    if (!Str.isNullOrEmpty(myResName)) {
      var jsonSerializer = AnimatorRegistry.getJson(myResName);
      if (jsonSerializer != null) {
        unSerialize(jsonSerializer);
      } else {
        setupAnimatorStub(this, myResName);
      }
      if (!string.IsNullOrEmpty(_myName)) {
        name = _myName;
      }
      applyConfig();
      var e = getEntity();
      e.getOrAdd<BlackboardComponent>(BlackboardComponent.index);
      e.getComponent<BlackboardComponent>(BlackboardComponent.index).SetNameComponentData(Str.create(name));
    } else {
      setSequence(getDefaultSequence());
    }
    if (myMode == Mode.Window) {
      layout();
			addCollider();
    }
  }

  /// <summary>
  /// Destroys existing animator children and the blackboard name before reloading, since
  /// unSerialize creates parts anew. myResName is updated only when it was already set, and in that
  /// case the stored config picks the sequence.
  /// </summary>
  public void reloadFromResource(Str objectName, Str? newSequence= null) {
    var jsonSerializer = AnimatorRegistry.getJson(objectName);
    if (jsonSerializer == null) {
      GameContext.GetLogger()?.Log("Не найден объект с именем:" + objectName);
      return;
    }
    this.forEachChildren<MeshAnimator>((ma) =>
    {
      removePart(ma);
      ma.destroy();
      return true;
    }, true);
    BlackboardComponent.RemoveNamedEntity(getName(), getEntity());
    unSerialize(jsonSerializer);
    if (!Str.isNullOrEmpty(myResName)) {
      myResName = objectName;
      applyConfig();
    } else if (!Str.isNullOrEmpty(newSequence)) {
      setSequence(newSequence);
    } else {
      setSequence(getDefaultSequence());
    }
  }

  /// <summary>
  /// Sequence choice goes by configured name, then index, then default. Multiline animators re-run
  /// _sys_setMultilineInfo with their current arrays and restore the saved size. Playback, colors,
  /// tiling and hover follow, and a final applyModifications rebuilds the geometry.
  /// </summary>
  private void applyConfig() {
    if (!Str.isNullOrEmpty(mySequenceName)) {
      setSequence(mySequenceName);
    } else if (mySequence >= 0) {
      setSequence(mySequence);
    } else {
      setSequence(myDefaultSequence);
    }
    
    setFrame(myFrameIndex);
		if (myMode == Mode.Multiline) {
			float prevW = myWidth;
			float prevH = myHeight;
			_sys_setMultilineInfo(myWidths, myHeights);
			setWindowWidth(prevW);
			setWindowHeight(prevH);
			applyModifications();
		}
    playAnimation(isPlayAnimation, myFps);
		HSBA = myHSBA;
		RGBT = myRGBT;
		if (myIsBlending) {
			isBlending = myIsBlending;
		}

		if (isUseTiling) {
      var worldScale = transform.localScale;
      TransformDataComponent.SetScale(worldScale.x, worldScale.y);
			rendererHolder.tiling(myTilingScaleX, myTilingScaleY);
		}
		updateShader();
		if (myIsHoverable) {
			registerForUpdates();
			registerHoverCollider(getCollider());
		}
    applyModifications();
  }
  
  public override void serialize(JsonSerializer serializer) {
  }

  /// <summary>
  /// Stores configuration for applyConfig, converting editor hue, saturation, lightness and alpha
  /// to Unity ranges. The Multiline and FOW branches read myCurrentSequence frame 0 and the mesh,
  /// so they need sequences loaded first.
  /// </summary>
  protected override void _unSerializeImpl(JsonSerializer serializer) {
    base._unSerializeImpl(serializer);
    _myName = serializer.getString("name", "");
    myResName = serializer.getStr("resName");
    mySequenceName = serializer.getStr("sequenceName");
    mySequence = serializer.getInt("sequence", -1);
    myCurrentCamera = serializer.getInt("camera", 0);
    myFrameIndex = serializer.getInt("frameIndex");
    isPlayAnimation = serializer.getBool("playAnimation");
    myIsHoverable = serializer.getBool("isHoverable");
    myIsBlending = serializer.getBool("isBlending");
    myFps = serializer.getInt("fps");
    myHSBA = new Vector4(
      ColorUtil.editorHueToUnityHue(serializer.getInt("hue")),
      ColorUtil.editorSaturationToUnitySaturation(serializer.getInt("saturation")),
      ColorUtil.editorLightnessToUnityLightness(serializer.getInt("lightness")),
      ColorUtil.editorAlphaToUnityAlpha(serializer.getInt("alpha", 100))
    );
    myRGBT = new Vector4(
      serializer.getFloat("redTint", 1.0f),
      serializer.getFloat("greenTint", 1.0f),
      serializer.getFloat("blueTint", 1.0f),
      serializer.getFloat("alphaTint", 0.0f)
    );

    isUseTiling = serializer.getBool("useTiling");
    myTilingScaleX = serializer.getFloat("tilingScaleX", 1.0f);
    myTilingScaleY = serializer.getFloat("tilingScaleY", 1.0f);
    if (serializer.getBool("isMultiline")) {
      size_x = serializer.getInt("size_x", 3);
      size_y = serializer.getInt("size_y", 3);
      var frameSizes = myCurrentSequence.myFrames[0].mySize;
      myWidth = serializer.getFloat("Width", frameSizes.x);
      myHeight = serializer.getFloat("Height", frameSizes.y);
      myWidths = SerializerHelper.floatArrayFromString(serializer.getString("myWidths", ""));
      myHeights = SerializerHelper.floatArrayFromString(serializer.getString("myHeights", ""));
      var uvxArray = SerializerHelper.floatArrayFromString(serializer.getString("myUVX", ""));
      var uvyArray = SerializerHelper.floatArrayFromString(serializer.getString("myUVY", ""));
			_sys_setMultilineUVs(uvxArray, uvyArray);
			_sys_setMode(Mode.Multiline);
      setWindowWidth(myWidth);
      setWindowHeight(myHeight);
    }

    if (serializer.getBool("isFOW")) {
      _sys_setFOWInfo();
      _sys_setMode(Mode.FOW);
    }
  }

  /// <summary>
  /// Builds a 3 × 3 grid from frame 0, with halves around an empty middle or quarter/half/quarter
  /// splits. A frame 2 wide with by25Percents gives widths [0, 0.5, 1, 0.5] and UVs [0, 0.25, 0.75,
  /// 1]; the measured window size is then restored.
  /// </summary>
  public void convertToMultiline(bool by25Percents = false) {
    // The window size is measured from the animator first (a level object has none set yet).
    setCalcVars(null);
    var windowWidth = getWindowWidth();
    var windowHeight = getWindowHeight();
    size_x = 3;
    size_y = 3;
    var frameSizes = myCurrentSequence.myFrames[0].mySize;
    myWidth = frameSizes.x;
    myHeight = frameSizes.y;

    if (by25Percents) {
      myWidths = new[] { 0.0f, frameSizes.x/4.0f, frameSizes.x/2.0f, frameSizes.x/4.0f};
      myHeights = new[] { 0.0f, frameSizes.y/4.0f, frameSizes.y/2.0f, frameSizes.y/4.0f};
    } else {
      myWidths = new[] { 0.0f, frameSizes.x/2.0f, 0.0f, frameSizes.x/2.0f };
      myHeights = new[] { 0.0f, frameSizes.y/2.0f, 0.0f, frameSizes.y/2.0f };
    }

    var uvxArray = getUVArray(myWidths, frameSizes.x);
    var uvyArray = getUVArray(myHeights, frameSizes.y);
    _sys_setMultilineUVs(uvxArray, uvyArray);
    _sys_setMode(Mode.Multiline);
    _sys_setMultilineInfo(myWidths, myHeights);
    setWindowWidth(windowWidth);
    setWindowHeight(windowHeight);
    updateMesh();
    updateCollider();
  }

	/// <summary>
	/// A white pixel tinted fully black, sized as a square, given a collider and placed 0.001 off
	/// its parent in z; it does not take part in the parent's resize.
	/// </summary>
	public static MeshAnimator createRubberSquare(BaseObject parent, float size = 0.2f) {
    var ma = AnimatorRegistry.createFromJson<MeshAnimator>(SystemStrings.strsyswhitepixel, false, false, null, null, null, false, false);
    ma.RGBT = new Vector4(0.0f, 0.0f, 0.0f, 1.0f);
    ma.updateShader();
    ma.setSequence(0);
    ma.IgnoredChildForResize = true;
    ma.setWindowWidth(size);
    ma.setWindowHeight(size);
    ma.addCollider();
    parent.addChild(ma, new Vector3(0.0f, 0.0f, -0.001f));
    return ma;
  }

  /// <summary>
  /// Same square with drag enabled and the given start, drag and stop listeners.
  /// </summary>
  public static MeshAnimator createRubberSquare(BaseObject parent, DragDelegate dragDD, ActionHandler startDD = null, ActionHandler stopDD = null) {
    var ma = createRubberSquare(parent);
    ma.enableDD(true);
    ma.setDDListeners(startDD, dragDD, stopDD);
    return ma;
  }

	public override void report() {
    base.report();
    _report("Animator Name = " + myName);
    _report("Current Sequence = " + getCurrentSequenceName());
    _report("***************************************");
  }

  /// <summary>
  /// Widths and heights are cloned because resizing edits them in place, while UV arrays are taken
  /// as they are from the other animator.
  /// </summary>
  public void _sys_setMultilineAs(MeshAnimator meshAnimator) {
    _sys_setMode(Mode.Multiline);
    _sys_setMultilineInfo((float[]) meshAnimator.myWidths.Clone(), (float[]) meshAnimator.myHeights.Clone());
    _sys_setMultilineUVs(meshAnimator.InputUVx, meshAnimator.InputUVy);
    setWindowWidth(meshAnimator.getWindowWidth());
    setWindowHeight(meshAnimator.getWindowHeight());
    applyModifications();
  }
  
  /// <summary>
  /// Orders same-size, same-width and same-height layouts before all others; layouts within each
  /// group compare equal.
  /// </summary>
  class LayoutComparer<T> : IComparer<T>
  {
    bool isSame(T t)
    {
      return t is SameSizeAs || t is SameWidthAs || t is SameHeightAs;
    }
    
    public int Compare(T x, T y)
    {
      bool xSame = isSame(x);
      bool ySame = isSame(y);
      if (xSame == ySame)
        return 0;
      if (xSame)
        return -1;
      return 1;
    }
  }
  private static readonly LayoutComparer<Layout> myLayoutComparer = new LayoutComparer<Layout>();
  
  /// <summary>
  /// Scans camera slots cyclically from 0 for the first variant marked original or flipped.
  /// Non-split sequences give 0, and when no slot qualifies a warning is logged and 0 is returned.
  /// </summary>
  public int tryGetOriginalCamera()
  {
    var camera = 0;
    
    var cams = myBaseSequence.myCameras;
    if (cams == null) {
      return camera;
    }
    if (cams.isEmpty()) {
      return camera;
    }
    if (camera < 0 || camera >= cams.size()) {
      return camera;
    }
    var curSeq = cams.at(camera);
    var oldCam = camera;
    while (curSeq == null || (!curSeq.isOriginalSequence && !curSeq.isFlippedSequence)) {
      camera++;
      if (camera == cams.size()) {
        camera = 0;
      }
      if (camera == oldCam) {
        Debug.LogWarning("No original/flipped sequences found, probably error in composite: " + myName);
        break;
      }
      curSeq = cams.at(camera);
    }  
    return camera;
  }
}
}
