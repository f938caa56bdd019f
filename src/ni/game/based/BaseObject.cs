/*
 * Implements the base scene object, which pairs a Unity GameObject with an entity-engine entity
 * and adds hierarchy, layout, input events, drag and drop, hit testing and renderer tinting on
 * top. Objects are built through startObjectCreation or createObject; these add the component and
 * run _sys_constructor, which creates the VIEW child, the entity with its components, and the
 * destroy hook. Both destroy() and Unity's OnDestroy go through that hook. Children are kept in
 * myChildren and parented under VIEW, while composite parts come from getParts overrides and
 * receive propagated tint, stencil and darken values. Layout works through AlignmentHolder calc
 * variables, whose absolute X/Y getters and setters map onto the transform plus the layout bounds.
 */
using System;
using System.Collections.Generic;
using App;
using App.Processing;
using Collections;
using Events;
using Core;
using Spots;
using Components;
using Lifecycle;
using ni.animation;
using ni.animation.mesh;
using ni.algo.cache;
using ni.events;
using ni.game.based.text;
using ni.serialization;
using ni.ui;
using ni.ui.alignment;
using ni.utils.calc;
using ni.utils.colliders;
using ni.utils.material;
using ni.utils.math;
using ni.utils.str;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using ni.utils.debug;
using Entity = Core.Entity;
using TweenRegistry = Components.TweenRegistry;
using ComponentKey = Core.ComponentKey;

namespace ni.game.based
{
public class BaseObject : MonoBehaviour, ISerializable, IAliveObject, IWindowControl, IAlphable
{
    /// <summary>
    /// Shared empty list that getChildren returns when an object has no children. Every instance
    /// hands out the same list, so callers must only read it.
    /// </summary>
    private static readonly PooledList<BaseObject> EMPTY_Children = new PooledList<BaseObject>(4, false, "");
    /// <summary>
    /// Shared empty result for the base getParts. It makes isComposite false and makes every part
    /// loop in this class do nothing unless a subclass overrides getParts.
    /// </summary>
    private static readonly IReadOnlyList<SequencePart> EMPTYParts = new List<SequencePart>();
    public string myDebugName = "";
    /// <summary>
    /// Global switch: while it is true, bubbleDDDragEvent ignores drag offsets for every object.
    /// </summary>
    public static bool isMoving = false;
    public Animation2.ModificationApplier APPLIER;
    /// <summary>
    /// Runs the whole teardown sequence. It stays null until _sys_constructor runs, so isAlive
    /// reports false for an object that was never constructed.
    /// </summary>
    private DestroyableHook myDestroyer;
    /// <summary>
    /// Only sets DispatchChildren here. The rest of setup happens in _sys_constructor, which
    /// startObjectCreation calls right after AddComponent.
    /// </summary>
    protected BaseObject()
    {
        DispatchChildren = false;
    }
    private ValueCallback<float> myOnMouseWheelDelegate;
    private List<IListenerHolder> myEventCallbacks = null;
    protected BaseCollider myCollider;
    /// <summary>
    /// Starts as this object. When another object is set, _sys_bubbleWheelEvent also fires that
    /// object's wheel delegate.
    /// </summary>
    private BaseObject myWindowEventsHandler;
    private Entity myEntity;
    private AnimationComponent myDeltaTimeUpdaterComponent;
    private EntityTransform myTransformDataComponent;
    private BaseObject myParent = null;
    /// <summary>
    /// Created on the first addChild. Null means no children, and getChildren then returns
    /// EMPTY_Children.
    /// </summary>
    private PooledList<BaseObject> myChildren = null;
    protected PartTypeEnum myPartType = PartTypeEnum.normal;
    /// <summary>
    /// Parts whose local z is rescheduled by updateUpPartsPosition. When the list is null, that
    /// step is skipped.
    /// </summary>
    protected List<SequencePart> myForceUpParts = null;
    public bool myIsPart = false;
    public bool myIsDecor = false;
    protected bool myDDEnabled = false;
    private ActionHandler myStartDragDelegate;
    protected DragDelegate myDragDelegate = null;
    private ActionHandler myStopDragDelegate;
    /// <summary>
    /// The object's own active flag, changed only by setActive and the destroy hook.
    /// </summary>
    private bool myIsActive = true;
    /// <summary>
    /// Active state inherited from the parent chain and recomputed by processActiveDeeply.
    /// isActiveDeeply additionally requires myIsActive.
    /// </summary>
    private bool myIsActiveDeeply = true;
    private GameObject myView;
    /// <summary>
    /// Intermediate "anchor" GameObject between this transform and VIEW. It is created on the first
    /// _sys_getAnchorObject call, which sets the flag on the next line.
    /// </summary>
    private GameObject myTransformAnchor;
    private bool myTransformAnchorAdded = false;
    private BaseObject myEventMask;
    /// <summary>
    /// Centre of the frame AABB, captured once when the anchor is created. Later changes to the
    /// bounds do not move this pivot.
    /// </summary>
    private Vector3 myFrameCenter = Vector3.zero;
    private RendererHolder myRendererHolder = null;
    private bool mySuppressActiveDeeplyProcessing = false;
    /// <summary>
    /// -1 means no width has been applied yet. onSetWindowWidth then skips its recentring shift,
    /// and serializeTransformData omits the key.
    /// </summary>
    private float myWindowWidth = -1;
    private float myWindowHeight = -1;
    /// <summary>
    /// -1 before any anchor request, 1 for frame pivot, 0 for centred pivot. _sys_getAnchorObject
    /// rewrites positions only when the requested mode differs from this value.
    /// </summary>
    private int myPivotState = -1;
    private Color myGizmoColor = Color.white;
    /// <summary>
    /// When true, layout measures against the parent and calls repack. Serialized only when false.
    /// </summary>
    protected bool myNeedRepack = true;
    protected bool myNeedInternalLayout = true;
    /// <summary>
    /// The getter returns myName, so renaming the GameObject directly does not change what name
    /// returns. The setter keeps both in step.
    /// </summary>
    public new string name
    {
        get { return myName.String; }
        set
        {
            gameObject.name = value;
            setName(Str.create(value));
        }
    }
    private WindowsLayer myWindowsLayer = null;
    private List<BaseObject> myObjectsForDispatchPump = null;
    private AlignmentHolder myAlignmentHolder = null;
    private Vector3[] points;
    public virtual void onObjectCreated()
    {
    }
    private bool myAutoResize = false;
    /// <summary>
    /// Calc rules for width and height, created the first time AutoResize is switched on. addChild
    /// and removeChild add and remove source values on them.
    /// </summary>
    private CalcRule myWidthRule;
    private CalcRule myHeightRule;
    /// <summary>
    /// Starts as the shared "&lt;noname&gt;" Str. findChildByNameDeep and findChildByHierarchyPath
    /// compare against this value.
    /// </summary>
    protected Str myName = str_noname;
    private List<Layout> myLayouts = null;
    private List<Layout> myTailLayouts = null;
    private bool myShowDebugInfo = false;
    private bool myVisible = true;
    private bool myEnabled = true;
    private TextObjectTMP myDebugTextInfo;
    /// <summary>
    /// Bounds cache. setMaxAABB, calculateMaxAABB and the resize delegates write it, and the base
    /// calculateFrameAABB simply returns it.
    /// </summary>
    private Bounds myMaxAABB = new Bounds();
    public BaseObject EventMask
    {
        get { return myEventMask; }
    }
    protected bool myIsCompositeFromInit = false;
    /// <summary>
    /// Maps a shortcut key to its action list. Created on the first addShortcutDelegate.
    /// </summary>
    private HashMap<Str, PooledList<ActionHandler>> myShortcuts = null;
    /// <summary>
    /// Position of the transform component when a drag starts. Drag offsets are added to it.
    /// </summary>
    protected Vector2 myStartDDPosition;
    /// <summary>
    /// Capture-phase listeners keyed by event type, created on the first add or set call.
    /// </summary>
    private HashMap<IEventType, PooledList<ValueCallback<IEvent>>> myCaptureEventListeners;
    private HashMap<IEventType, PooledList<ValueCallback<IEvent>>> myBubbleEventListeners;
    /// <summary>
    /// One shared snapshot buffer used by every object for both event phases. Each dispatch
    /// appends its snapshot above those of the dispatches it runs inside and trims it off again.
    /// </summary>
    private static readonly ItemList<ValueCallback<IEvent>> myEventDelegatesToProcess =
        new ItemList<ValueCallback<IEvent>>(32);
    /// <summary>
    /// Dirty flags set by the tint and stencil setters when they change a part or a particle.
    /// updateShader reads them and clears them.
    /// </summary>
    private bool myNeedUpdateChildren = false;
    private bool myNeedUpdateParticles = false;
    public static Vector3 defaultChildPosition = new Vector3(0, 0, 0.0f - 0.001f);
    /// <summary>
    /// Breadth-first work queue for findChildByNameDeep, shared by all instances and cleared at the
    /// start of each search.
    /// </summary>
    private static readonly Queue<BaseObject> _searchTemp = new Queue<BaseObject>();
    public static readonly Str strNormalFont = Str.create("editorNormalFont");
    public static readonly Str strTitleFont = Str.create("editorTitleFont");
    public static readonly Str strButtonFont = Str.create("editorButtonFont");
    private static readonly Str str_noname = Str.create("<noname>");
    /// <summary>
    /// Scratch buffer of the five candidate points in positionByMagnet, overwritten on every call.
    /// </summary>
    private static readonly Vector2[] myGridPoints = new Vector2[5];
    public bool myIsBlockDarken = false;
    /// <summary>
    /// Static registry of objects whose isBlockDarken is set while they have a renderer holder.
    /// clearDarkenFromNotAffected walks it.
    /// </summary>
    private static readonly PooledList<BaseObject> blockedDarkenBaseObjects =
        new PooledList<BaseObject>(4, true, "BaseObject.blockedDarkenBaseObjects");
    public GameObject _sys_getViewObject()
    {
        return myView;
    }
    /// <summary>
    /// Lazily inserts the anchor between this transform and VIEW, then places anchor and VIEW so
    /// the anchor's origin is either the object origin (useFramePivot true) or the frame centre. In
    /// both modes the view keeps its world placement. Precondition: myView is non-null once
    /// useFramePivot is honoured, because VIEW's local position is written directly.
    /// </summary>
    public GameObject _sys_getAnchorObject(bool useFramePivot)
    {
        if (!myTransformAnchorAdded)
        {
            myTransformAnchorAdded = true;
            myTransformAnchor = new GameObject("anchor");
            myTransformAnchor.transform.SetParent(_sys_transform);
            // The frame centre is taken from calculateFrameAABB only at creation. Example: min
            // (0,0) and max (4,2) give a centre of (2,1).
            var aabb = calculateFrameAABB();
            var frameCenter = Vector3.zero;
            frameCenter.x += (aabb.max.x + aabb.min.x) / 2;
            frameCenter.y += (aabb.max.y + aabb.min.y) / 2;
            myFrameCenter = frameCenter;
            // VIEW moves under the anchor with an identity local transform, so rotating or scaling
            // the anchor affects everything drawn in VIEW.
            if (myView != null)
            {
                myView.transform.SetParent(myTransformAnchor.transform);
                myView.transform.localScale = Vector3.one;
                myView.transform.localRotation = Quaternion.identity;
                myView.transform.localPosition = Vector3.zero;
            }
        }
        if (useFramePivot)
        {
            // Frame pivot: anchor and view both sit at local zero, so the anchor origin is the
            // object origin.
            if (myPivotState != 1)
            {
                myView.transform.localPosition = Vector3.zero;
                myTransformAnchor.transform.localPosition = Vector3.zero;
                myPivotState = 1;
            }
        }
        else
        {
            // Centred pivot: the anchor moves to the frame centre and VIEW is offset by the
            // opposite amount. With centre (2,1), the anchor goes to (2,1) and VIEW to (-2,-1), so
            // the visuals stay put while the anchor pivots about the centre.
            if (myPivotState != 0)
            {
                myTransformAnchor.transform.localPosition = myFrameCenter;
                myView.transform.localPosition = -myFrameCenter;
                myPivotState = 0;
            }
        }
        return myTransformAnchor;
    }
    /// <summary>
    /// Second-stage constructor run by startObjectCreation. It builds the VIEW child, registers a
    /// new entity with its components, and installs the destroy hook. It must run exactly once per
    /// object before any method that touches myEntity, the transform component or myDestroyer.
    /// </summary>
    private void _sys_constructor()
    {
        myWindowEventsHandler = this;
        // Children are parented under this VIEW transform in addChild. It is not the object's own
        // transform.
        myView = new GameObject("VIEW");
        myView.transform.SetParent(transform);
		myEntity = GameContext.entityEngine.addEntity();
		myEntity.AddComponent(GameContext.entityEngine.getComponent<LogComponent>());
		// TakeComponent hands back the attached instance, which is kept so transform data can be
		// written without looking it up.
		myTransformDataComponent = myEntity.TakeComponent<EntityTransform>(GameContext.entityEngine.getComponent<EntityTransform>());
		myEntity.AddComponent(GameContext.entityEngine.getComponent<ComponentMarker>());
		myEntity.AddComponent(GameContext.entityEngine.getComponent<RendererComponent>());
		myEntity.AddComponent(GameContext.entityEngine.getComponent<TweenRegistry>());
		myEntity.AddComponent(GameContext.entityEngine.getComponent<AudioComponent>());
		myEntity.AddComponent(GameContext.entityEngine.getComponent<ParticlesComponent>());
        myTransformDataComponent.SetBaseObject(this);
        // Auto update is off, so code in this class calls ApplyChanges after transform-component
        // edits where it needs them applied, as in moveTo and setCalcVars.
        myTransformDataComponent.SetAutoUpdate(false);
		myDeltaTimeUpdaterComponent = myEntity.TakeComponent<AnimationComponent>(GameContext.entityEngine.getComponent<AnimationComponent>());
		myEntity.AddComponent(GameContext.entityEngine.getComponent<NoOpComponent>());
		myEntity.AddComponent(GameContext.entityEngine.getComponent<BlackboardComponent>());
        myDeltaTimeUpdaterComponent.Setup(this, true);
        // The entity is handed to the engine only after all its components are attached.
        GameContext.entityEngine.addEntity(myEntity);
        // Teardown body, run once by the hook. It clears the active flags, detaches from the
        // parent and the alignment rules, strips the entity's components, removes the entity, and
        // finally calls onDestroyEvent.
        myDestroyer = new DestroyableHook(new HookHandler(delegate
        {
            myIsActive = false;
            myIsActiveDeeply = false;
            // Drag start sets SuppressColliders on the window manager, so a destroyed drag-enabled
            // object turns it back off.
            if (myDDEnabled)
            {
				GameContext.windowManager.SuppressColliders = false;
            }
            if (myParent != null)
            {
                // A part is removed through removePart before the general removeChild, so part
                // bookkeeping is cleared first.
                if (myIsPart)
                {
                    myParent.removePart(this);
                }
                myParent.removeChild(this);
            }
            if (myAlignmentHolder != null)
            {
                myAlignmentHolder.removeAlignmentRules();
            }
            if (myEntity.isAlive())
            {
                // The descriptor, if any, is unbound before the components are cleared, while the
                // entity still holds them.
                GameObjectDescriptorComponent descriptorComponent = myEntity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
                if (descriptorComponent != null && descriptorComponent.GetGameObjectDescriptor() != null)
                {
                    descriptorComponent.GetGameObjectDescriptor().unbind(myEntity);
                }
                EntityList<ComponentKey> usedComponents = myEntity.getUsedComponents();
                // Used components are cleared from last to first before the entity is removed.
                for (int i = usedComponents.GetCount() - 1; i >= 0; i--)
                {
                    usedComponents.get(i).clear();
                }
				GameContext.entityEngine.removeEntity(myEntity);
            }
            // Runs after the entity is gone, so overrides see an object already detached from its
            // parent and the engine.
            onDestroyEvent();
        }));
        // Called once the entity is built and registered, and before onObjectCreated, which
        // createObject calls later.
        onConstructorCompleted(myEntity);
    }
    protected virtual void onConstructorCompleted(Entity thisEntity)
    {
    }
    /// <summary>
    /// True if the window manager grants access to this object or to any ancestor, checked from
    /// this object up to the root.
    /// </summary>
    public bool isWindowAccessibleForEvents()
    {
		if (GameContext.windowManager.isWindowAccessibleForEvents(this))
        {
            return true;
        }
        return myParent != null && myParent.isWindowAccessibleForEvents();
    }
    /// <summary>
    /// Writes alpha through the propagating property and then refreshes the shader. Setting alpha
    /// alone only marks parts and particles dirty.
    /// </summary>
    public virtual void setAlpha(float value)
    {
        alpha = value;
        updateShader();
    }
    public virtual float getAlpha()
    {
        return alpha;
    }
    public virtual BaseCollider getCollider()
    {
        return myCollider;
    }
    public bool hasCollider()
    {
        return myCollider != null;
    }
    /// <summary>
    /// Acts only when getCollider returns a collider, which in the base class means one was
    /// registered earlier. It then refreshes the collider, re-registers it with the window manager
    /// and enables per-frame updates.
    /// </summary>
    public virtual void addCollider(BaseObject listener = null)
    {
        BaseCollider baseCollider = getCollider();
        if (baseCollider != null)
        {
            if (listener != null)
            {
                baseCollider.setListener(listener);
            }
            updateCollider();
            registerHoverCollider(baseCollider, listener);
            registerForUpdates();
        }
    }
    /// <summary>
    /// Destroys the collider and disables updates, undoing the last two steps of addCollider.
    /// </summary>
    public virtual void removeCollider()
    {
        clearHoverCollider();
        unRegisterForUpdates();
    }
    public virtual void updateCollider()
    {
    }
    public RendererHolder rendererHolder
    {
        get { return myRendererHolder; }
        set
        {
            myRendererHolder = value;
        }
    }
    public PartTypeEnum PartType
    {
        get { return myPartType; }
        // Setting a tech part type also makes the object fully transparent and refreshes its
        // shader.
        set
        {
            myPartType = value;
            if (isTechPartType(myPartType))
            {
                alpha = 0f;
                updateShader();
            }
        }
    }
    /// <summary>
    /// Tech part types are the seven listed below. Tint setters skip them, and calculateMaxAABB and
    /// calculateBottomLocalZ leave them out.
    /// </summary>
    public static bool isTechPartType(PartTypeEnum partType)
    {
        if (partType == PartTypeEnum.hotzone || partType == PartTypeEnum.bounds || partType == PartTypeEnum.blockerBounds || partType == PartTypeEnum.buildingBlock || partType == PartTypeEnum.productionArea || partType == PartTypeEnum.genericTechPart || partType == PartTypeEnum.gameLogicBounds)
        {
            return true;
        }
        return false;
    }
    public IIndexedCollection<BaseObject> getChildren()
    {
        if (myChildren == null)
        {
            return EMPTY_Children;
        }
        return myChildren;
    }
    /// <summary>
    /// Visits direct children from last to first, calling the functor on children that are T. With
    /// deep set, it then descends into every child, T or not. The first false from the functor or
    /// from a subtree stops the walk and returns false. The pooled list taken from CacheUtils is
    /// pushed back on every return path.
    /// </summary>
    public bool forEachChildren<T>(ChildVisitor<T> functor, bool deep = false) where T : BaseObject
    {
        Guard.NullArgument(functor, "functor");

        PooledList<BaseObject> bagChildren = CacheUtils<BaseObject>.popUniqueList();
        bagChildren.Contains(getChildren());
        for (int i = bagChildren.GetCount() - 1; i >= 0; i--)
        {
            BaseObject child = bagChildren.Contains(i);
            T typeChild = child as T;
            if (typeChild != null && !functor(typeChild))
            {
                CacheUtils<BaseObject>.pushUniqueList(bagChildren);
                return false;
            }
            if (deep && !child.forEachChildren(functor, deep))
            {
                CacheUtils<BaseObject>.pushUniqueList(bagChildren);
                return false;
            }
        }
        CacheUtils<BaseObject>.pushUniqueList(bagChildren);
        return true;
    }
    /// <summary>
    /// Returns null when no listener was ever added and autoCreate is false. unlistenAllEvents
    /// relies on that.
    /// </summary>
    private List<IListenerHolder> getEventCallbacks(bool autoCreate)
    {
        if (autoCreate && myEventCallbacks == null)
        {
            myEventCallbacks = new List<IListenerHolder>();
        }
        return myEventCallbacks;
    }
    public EntityTransform TransformDataComponent
    {
        get { return myTransformDataComponent; }
    }
    /// <summary>
    /// Hides the inherited member with a plain pass-through. The private gameObject below does the
    /// same, and _sys_gameObject exposes it publicly.
    /// </summary>
    public new Transform transform
    {
        get { return base.transform; }
    }
    public Transform _sys_transform
    {
        get { return base.transform; }
    }
    private new GameObject gameObject
    {
        get { return base.gameObject; }
    }
    public GameObject _sys_gameObject
    {
        get { return base.gameObject; }
    }
    /// <summary>
    /// Goes straight to the GameObject, so added Unity components sit next to this one and not on
    /// VIEW.
    /// </summary>
    public new T AddComponent<T>() where T : Component
    {
        return base.gameObject.AddComponent<T>();
    }
    public new Component AddComponent(Type componentType)
    {
        return base.gameObject.AddComponent(componentType);
    }
    public Entity getEntity()
    {
        return myEntity;
    }
    public void setWindowEventsHandler(BaseObject windowEventsHandler)
    {
        myWindowEventsHandler = windowEventsHandler;
    }
    /// <summary>
    /// Replaces the current collider, destroying the old one if it is a different instance. A
    /// non-null collider gets its listener, which defaults to this, and is registered with the
    /// window manager under its physics collider.
    /// </summary>
    public void registerHoverCollider(BaseCollider collider, BaseObject listener = null)
    {
        if (myCollider != collider && myCollider != null)
        {
            myCollider.destroy();
        }
        myCollider = collider;
        if (myCollider != null)
        {
            if (listener == null)
            {
                listener = this;
            }
            myCollider.setListener(listener);
			GameContext.windowManager.registerCollider(myCollider.getPhysicCollider(), myCollider);
        }
    }
    public void clearHoverCollider()
    {
        if (myCollider != null)
        {
            myCollider.destroy();
            myCollider = null;
        }
    }
    /// <summary>
    /// Destroys the collider on this object and, recursively, on every descendant reached through
    /// getChildren.
    /// </summary>
    public void fullClearHoverColliders()
    {
        clearHoverCollider();
        IIndexedCollection<BaseObject> children = getChildren();
        for (int i = 0; i < children.GetCount(); i++)
        {
            children.GetItem(i).fullClearHoverColliders();
        }
    }
    /// <summary>
    /// False before _sys_constructor (no hook yet) and after the hook has run.
    /// </summary>
    public bool isAlive()
    {
        if (myDestroyer == null)
        {
            return false;
        }
        return myDestroyer.isAlive();
    }
    /// <summary>
    /// Unlistens every holder returned by listenEvents. The list keeps its entries.
    /// </summary>
    public void unlistenAllEvents()
    {
        List<IListenerHolder> callbacks = getEventCallbacks(false);
        if (callbacks != null)
        {
            for (int i = 0; i < callbacks.Count; i++)
            {
                callbacks[i].unlisten();
            }
        }
    }
    /// <summary>
    /// Releases the material, stops updates, drops event listeners and the collider, and leaves the
    /// window layer. The component fields are nulled last, so anything called after this that
    /// touches the transform or update component must not run on a destroyed object.
    /// </summary>
    protected virtual void onDestroyEvent()
    {
        if (rendererHolder != null)
        {
            rendererHolder.freeMaterial();
            rendererHolder = null;
        }
        unRegisterForUpdates();
        unlistenAllEvents();
        clearHoverCollider();
        if (myWindowsLayer != null)
        {
            myWindowsLayer.removeWindow(this);
        }
        if (myCollider != null)
        {
            myCollider.destroy();
        }
        myTransformDataComponent = null;
        myDeltaTimeUpdaterComponent = null;
    }
    public virtual void reset()
    {
        onResetEvent();
    }
    public virtual void onWindowOnTopEvent()
    {
    }
    protected virtual void onResetEvent()
    {
    }
    protected virtual void onUpdateEvent()
    {
    }
    /// <summary>
    /// Returns true only when this call actually ran the hook. Later calls find it no longer alive
    /// and return false.
    /// </summary>
    private bool _callDestroyer()
    {
        if (myDestroyer != null && myDestroyer.isAlive())
        {
            myDestroyer.destroy();
            return true;
        }
        return false;
    }
    /// <summary>
    /// Unity's destroy callback. It runs the hook if destroy() has not already done so.
    /// </summary>
    private void OnDestroy()
    {
        _callDestroyer();
    }
    /// <summary>
    /// Toggles updates on the AnimationComponent set up in _sys_constructor. Calling it after
    /// onDestroyEvent has nulled that field would dereference null.
    /// </summary>
    public void registerForUpdates()
    {
        myDeltaTimeUpdaterComponent.SetUpdateEnabled(true);
    }
    public void unRegisterForUpdates()
    {
        myDeltaTimeUpdaterComponent.SetUpdateEnabled(false);
    }
    public AnimationComponent DeltaTimeUpdaterComponent
    {
        get
        {
            return myDeltaTimeUpdaterComponent;
        }
    }
    protected virtual void onSetActive(bool isActive)
    {
        // Newly activated objects pick up the global darken mode through their entity.
        if (isActive && WindowManager.isDarkenMode)
        {
            WindowManager.setDarkenHSBA(myEntity, true);
        }
    }
    /// <summary>
    /// A root copies its own flag into the deep flag. Any other object takes its parent's
    /// isActiveDeeply, which is false when the parent itself is inactive. The result is then pushed
    /// down the subtree.
    /// </summary>
    protected void processActiveDeeply()
    {
        if (myParent == null)
        {
            myIsActiveDeeply = myIsActive;
        }
        else
        {
            myIsActiveDeeply = Parent.isActiveDeeply();
        }
        propagateActiveDeeplyToChildren(myIsActiveDeeply);
    }
    private void propagateActiveDeeplyToChildren(bool isActive)
    {
        if (myChildren != null)
        {
            for (int i = myChildren.GetCount() - 1; i >= 0; i--)
            {
                BaseObject child = myChildren.Contains(i);
                // The written value is overwritten at once by the child's own recomputation, which
                // reads this object's updated state.
                child.myIsActiveDeeply = isActive;
                child.processActiveDeeply();
            }
        }
    }
    /// <summary>
    /// Ignored on dead objects. The GameObject's active state is always written, but deep
    /// recomputation and onSetActive run only when the flag actually changes.
    /// </summary>
    public void setActive(bool isActive)
    {
        if (!isAlive()) return;
        bool oldActive = myIsActive;
        myIsActive = isActive;
        gameObject.SetActive(myIsActive);
        if (oldActive != myIsActive)
        {
            processActiveDeeply();
            onSetActive(myIsActive);
        }
    }
    public void setOnMouseWheelDelegate(ValueCallback<float> onMouseWheelDelegate)
    {
        myOnMouseWheelDelegate = onMouseWheelDelegate;
    }
    public virtual bool isOneFramed()
    {
        return false;
    }
    public virtual void update(float deltaTime, float gameplayDeltaTime)
    {
    }
    /// <summary>
    /// Per-frame entry point. An object that is inactive while its deep flag is still set is
    /// switched back on through setActive, and is updated only from the next call.
    /// </summary>
    public void updateDeltaTime(float deltaTime, float gameplayDeltaTime)
    {
        if (!myDestroyer.isAlive())
        {
            return;
        }
        if (!myIsActive)
        {
            if (myIsActiveDeeply)
            {
                setActive(true);
            }
            return;
        }

        update(deltaTime, gameplayDeltaTime);
        onUpdateEvent();
    }
    public bool isActive()
    {
        return myIsActive;
    }
    /// <summary>
    /// Requires both the object's own flag and the inherited flag.
    /// </summary>
    public bool isActiveDeeply()
    {
        if (!myIsActive)
        {
            return false;
        }
        return myIsActiveDeeply;
    }
    /// <summary>
    /// Returns null and records nothing when there is no event router. Otherwise it keeps the
    /// holder so unlistenAllEvents can detach it later.
    /// </summary>
    public IListenerHolder listenEvents<TEvent>(EventCallback<TEvent> evt) where TEvent : AbstractEvent
    {
		EventRouter eventRouter = GameContext.eventRouter;
        if (eventRouter != null)
        {
            IListenerHolder listener = eventRouter.registerListener(evt);
            getEventCallbacks(true).Add(listener);
            return listener;
        }
        return null;
    }
    /// <summary>
    /// Same as startObjectCreation, followed by onObjectCreated. unSerializeChildren uses the split
    /// form so data can be loaded between the two steps.
    /// </summary>
    public static TBaseObject createObject<TBaseObject>(Type type = null) where TBaseObject : BaseObject
    {
        TBaseObject baseObject = startObjectCreation<TBaseObject>(type);
        baseObject.onObjectCreated();
        return baseObject;
    }
    /// <summary>
    /// When type is given, it must be TBaseObject or a subclass, or the cast throws. The GameObject
    /// is named after the concrete type before _sys_constructor runs.
    /// </summary>
    public static TBaseObject startObjectCreation<TBaseObject>(Type type = null) where TBaseObject : BaseObject
    {
        GameObject gameObject = new GameObject("BaseObject");
        if (type == null)
        {
            type = typeof(TBaseObject);
        }
        gameObject.name = type.Name;
        TBaseObject baseObject = (TBaseObject)gameObject.AddComponent(type);
        baseObject._sys_constructor();
        return baseObject;
    }
    public TUnityComponent addComponent<TUnityComponent>() where TUnityComponent : Component
    {
        return gameObject.AddComponent<TUnityComponent>();
    }
    /// <summary>
    /// Reparents only while alive, so a destroyed object is never moved.
    /// </summary>
    private void _sys_setTransformAsParent(Transform aTransform)
    {
        if (isAlive())
        {
            gameObject.transform.SetParent(aTransform);
        }
    }
    private void _sys_setParent(BaseObject baseObject)
    {
        if (baseObject != null && baseObject.isAlive())
        {
            _sys_setTransformAsParent(baseObject.gameObject.transform);
        }
    }
    public bool IgnoredChildForResize { get; set; }
    protected void setSuppressActiveDeeplyProcessing(bool value)
    {
        mySuppressActiveDeeplyProcessing = value;
    }
    /// <summary>
    /// Attaches a child under VIEW, or under this transform if VIEW is absent, after removing it
    /// from any previous parent. Re-adding an existing child skips reparenting but still applies
    /// the resize or position step. With AutoResize, the child's width, height and absolute
    /// position become sources of the resize rules, and the position argument is ignored.
    /// </summary>
    public virtual void addChild(BaseObject baseObject, Vector3 position = default(Vector3), bool ignoreResize = false)
    {
        // Set even for a child that is already present, so repeated calls can change whether it
        // counts toward resize.
        baseObject.IgnoredChildForResize = ignoreResize;
        if (myChildren == null)
        {
            myChildren = new PooledList<BaseObject>(4, false, "");
        }
        if (!myChildren.Contains(baseObject))
        {
            if (baseObject.myParent != null)
            {
                baseObject.myParent.removeChild(baseObject);
            }
            if (myView != null)
            {
                baseObject._sys_setTransformAsParent(myView.transform);
            }
            else
            {
                baseObject._sys_setParent(this);
            }
            myChildren.Add(baseObject);
            baseObject.myParent = this;
            // Subclasses can suppress the active-state recomputation during bulk adds through
            // setSuppressActiveDeeplyProcessing.
            if (!mySuppressActiveDeeplyProcessing)
            {
                baseObject.processActiveDeeply();
            }
        }

        if (AutoResize)
        {
            if (!ignoreResize)
            {
                AlignmentHolder ah = baseObject.getAlignmentHolder();
                myWidthRule.addSourceValue(ah.getWidthCalcVar());
                myWidthRule.addSourceValue(ah.getAbsoluteX());
                myHeightRule.addSourceValue(ah.getHeightCalcVar());
                myHeightRule.addSourceValue(ah.getAbsoluteY());
                myWidthRule.calculate();
                myHeightRule.calculate();
            }
        }
        else
        {
            // The position goes to both the Unity transform and the transform component so the two
            // agree.
            baseObject.transform.localPosition = position;
            baseObject.myTransformDataComponent.SetPosition(position);
        }
    }
    /// <summary>
    /// Runs from last to first, because each destroy calls removeChild on this object and shrinks
    /// the list. The final Clear empties whatever remains.
    /// </summary>
    public void destroyChildren()
    {
        IIndexedCollection<BaseObject> children = getChildren();
        for (int i = children.GetCount() - 1; i >= 0; i--)
        {
            children.GetItem(i).destroy();
        }
        if (myChildren != null)
        {
            myChildren.Clear();
        }
    }
    /// <summary>
    /// Detaches a child, clears its part entry and recomputes its active state as a root. With
    /// AutoResize, it strips the child's calc vars from both rules by identity and recalculates,
    /// whether or not the child was found.
    /// </summary>
    public virtual void removeChild(BaseObject baseObject)
    {
        if (myChildren == null)
        {
            return;
        }
        if (myChildren.Contains(baseObject))
        {
            // Dead children are not reparented, because their GameObject may already be destroyed.
            if (baseObject.isAlive())
            {
                baseObject.gameObject.transform.SetParent(null);
            }
            myChildren.Remove(baseObject);
            removePart(baseObject);
            baseObject.myParent = null;
            baseObject.processActiveDeeply();
        }
        if (AutoResize)
        {
            AlignmentHolder ah = baseObject.getAlignmentHolder();
            List<CalcVar> cvs = myWidthRule.getSourceValues();
            for (int i = cvs.Count - 1; i >= 0; i--)
            {
                CalcVar cv = cvs[i];
                if (cv == ah.getWidthCalcVar() || cv == ah.getAbsoluteX())
                {
                    cvs.RemoveAt(i);
                }
            }
            cvs = myHeightRule.getSourceValues();
            for (int i = cvs.Count - 1; i >= 0; i--)
            {
                CalcVar cv = cvs[i];
                if (cv == ah.getHeightCalcVar() || cv == ah.getAbsoluteY())
                {
                    cvs.RemoveAt(i);
                }
            }
            myWidthRule.calculate();
            myHeightRule.calculate();
        }
    }
    /// <summary>
    /// Writes name, non-default size limits, an inactive flag, a non-zero layer, the runtime class
    /// name, transform flags, and then the children. Defaults are left out so unSerialize restores
    /// them from its fallback values.
    /// </summary>
    public virtual void serialize(JsonSerializer serializer)
    {
        serializer.add("name", name);
        if (myAlignmentHolder != null)
        {
            CalcVar widthCalcVar = myAlignmentHolder.getWidthCalcVar();
            // The minimum 0.0001 that getAlignmentHolder and setMinMaxSize install by default is
            // not written, so a load with the -1 fallback restores the same value.
            if (widthCalcVar.hasMinValue() && !NIMathUtils.equal(widthCalcVar.getMinValue(), 0.0001f))
            {
                serializer.add("minWidth", widthCalcVar.getMinValue());
            }
            if (widthCalcVar.hasMaxValue())
            {
                serializer.add("maxWidth", widthCalcVar.getMaxValue());
            }

            CalcVar heightCalcVar = myAlignmentHolder.getHeightCalcVar();
            if (heightCalcVar.hasMinValue() && !NIMathUtils.equal(heightCalcVar.getMinValue(), 0.0001f))
            {
                serializer.add("minHeight", heightCalcVar.getMinValue());
            }
            if (heightCalcVar.hasMaxValue())
            {
                serializer.add("maxHeight", heightCalcVar.getMaxValue());
            }
        }
        if (!myIsActive)
        {
            serializer.add("isActive", myIsActive);
        }
        if (gameObject.layer != 0)
        {
            serializer.add("layer", gameObject.layer);
        }
        // The class string is what unSerializeChildren passes to Type.GetType to recreate a child
        // of the same type.
        serializer.add("class", GetType().ToString());
        serializeTransformData(serializer);
        serializeChildren(serializer);
    }
    /// <summary>
    /// Load order: name, layer, entity data, active flag, transform, children, and size limits
    /// last. Children are created and loaded before this object's min/max are applied.
    /// </summary>
    protected virtual void _unSerializeImpl(JsonSerializer serializer)
    {
        name = serializer.getString("name", "");
        // Redundant with the name setter's own setName call, but keeps myName in step if a
        // subclass overrides how setName is reached.
        myName = Str.create(name);
        gameObject.layer = serializer.getInt("layer", 0);
        myEntity.load(serializer);
        // A missing key means active, which matches serialize writing the flag only when false.
        setActive(serializer.getBool("isActive", true));
        unSerializeTransformData(serializer);
        unSerializeChildren(serializer);
        // A missing key yields -1, which setMinMaxSize maps to the default minimum of 0.0001 and
        // to no maximum.
        setMinMaxSize(serializer.getFloat("minWidth", -1.0f)
            , serializer.getFloat("minHeight", -1.0f)
            , serializer.getFloat("maxWidth", -1.0f)
            , serializer.getFloat("maxHeight", -1.0f));
    }
    public virtual void unSerialize(JsonSerializer serializer)
    {
        _unSerializeImpl(serializer);
    }
    /// <summary>
    /// Writes only flags and window sizes that differ from their defaults. Position, scale and
    /// rotation are not written here.
    /// </summary>
    protected void serializeTransformData(JsonSerializer serializer)
    {
        if (IgnoredChildForResize)
        {
            serializer.add("IgnoredChildForResize", true);
        }
        if (!NeedRepack)
        {
            serializer.add("NeedRepack", false);
        }
        if (myWindowWidth != -1.0f)
        {
            serializer.add("myWindowWidth", myWindowWidth);
        }
        if (myWindowHeight != -1.0f)
        {
            serializer.add("myWindowHeight", myWindowHeight);
        }
    }
    /// <summary>
    /// Reads each value from a short key when present and otherwise from the long "transform.*"
    /// key. It sets the Unity transform, then copies position, x/y scale and z angle into the
    /// transform component, and restores window sizes with -1 meaning unset.
    /// </summary>
    protected void unSerializeTransformData(JsonSerializer serializer)
    {
        // pos
        float posX = serializer.hasKey("x") ? serializer.getFloatRounded2("x", 0.0f) : serializer.getFloatRounded2("transform.position.x", 0.0f);
        float posY = serializer.hasKey("y") ? serializer.getFloatRounded2("y", 0.0f) : serializer.getFloatRounded2("transform.position.y", 0.0f);
        float posZ = serializer.hasKey("z") ? serializer.getFloat("z", 0.0f) : serializer.getFloat("transform.position.z", 0.0f);
        transform.localPosition = new Vector3(posX, posY, posZ);

        // scale
        float scaleX = serializer.hasKey("scaleX") ? serializer.getFloat("scaleX", 0.0f) : serializer.getFloat("transform.localScale.x", 1.0f);
        float scaleY = serializer.hasKey("scaleY") ? serializer.getFloat("scaleY", 0.0f) : serializer.getFloat("transform.localScale.y", 1.0f);
        float scaleZ = serializer.hasKey("scaleZ") ? serializer.getFloat("scaleZ", 0.0f) : serializer.getFloat("transform.localScale.z", 1.0f);
        transform.localScale = new Vector3(scaleX, scaleY, scaleZ);

        // angle
        float angleX = serializer.getFloat("transform.localRotation.x", 0.0f);
        float angleY = serializer.getFloat("transform.localRotation.y", 0.0f);
        float angleZ;
        if (serializer.hasKey("angle"))
        {
            angleZ = serializer.getFloat("angle", 0.0f);
        }
        else
        {
            angleZ = serializer.getFloat("transform.localRotation.z", 0.0f);
        }
        // eulerAngles sets world rotation, so the angles are interpreted in world space, not
        // relative to the parent.
        transform.eulerAngles = new Vector3(angleX, angleY, angleZ);

        IgnoredChildForResize = serializer.getBool("IgnoredChildForResize", false);
        NeedRepack = serializer.getBool("NeedRepack", true);

        // The transform component gets local position and only the x/y scale and z angle read back
        // from the transform.
        myTransformDataComponent.SetPosition(transform.localPosition);
        Vector3 scale = transform.localScale;
        Vector3 angle = transform.eulerAngles;
        myTransformDataComponent.SetScale(scale.x, scale.y);
        myTransformDataComponent.SetXYAngle(angle.z);

        myWindowWidth = serializer.getFloat("myWindowWidth", -1.0f);
        myWindowHeight = serializer.getFloat("myWindowHeight", -1.0f);
     }
    /// <summary>
    /// Only children that are NIContainer instances are written under "oldChildren". Other child
    /// types are not saved.
    /// </summary>
    private void serializeChildren(JsonSerializer serializer)
    {
        IIndexedCollection<BaseObject> children = getChildren();
        if (children.GetCount() > 0)
        {
            JsonSerializer.Array jsonArray = serializer.addArray("oldChildren");
            for (int i = 0; i < children.GetCount(); i++)
            {
                BaseObject childBaseObject = children.GetItem(i);
                NIContainer childContainer = childBaseObject as NIContainer;
                if (childContainer != null)
                {
                    childContainer.serialize(jsonArray.addItem());
                }
            }
        }
    }
    /// <summary>
    /// For each entry, creates an object of the stored class, attaches it before loading its data,
    /// loads it, and only then calls onObjectCreated. A non-empty class goes straight to
    /// _unSerializeImpl, so overrides of unSerialize are bypassed for those children.
    /// </summary>
    public void unSerializeChildren(JsonSerializer serializer)
    {
        JsonSerializer.Array jsonArray = serializer.getJsonSerializerArray("oldChildren");
        if (jsonArray != null)
        {
            for (int i = 0; i < jsonArray.size(); i++)
            {
                JsonSerializer childBaseObject = jsonArray.getItem(i);
                string childType = childBaseObject.getString("class", "");
                BaseObject baseObject = startObjectCreation<BaseObject>(Type.GetType(childType));
                addChild(baseObject);
                if (!string.IsNullOrEmpty(childType))
                {
                    baseObject._unSerializeImpl(childBaseObject);
                }
                else
                {
                    baseObject.unSerialize(childBaseObject);
                }
                baseObject.onObjectCreated();
            }
        }
    }
    /// <summary>
    /// Handlers run when the destroy hook fires. A key lets getHandlerAndRemove take a handler back
    /// out.
    /// </summary>
    public void addDestroyHandler(HookHandler destroyHandler, Str key = null)
    {
        myDestroyer.addHandler(destroyHandler, key);
    }
    public void removeDestroyHandler(HookHandler destroyHandler)
    {
        myDestroyer.removeHandler(destroyHandler);
    }
    public HookHandler getHandlerAndRemove(Str key)
    {
        return myDestroyer.getHandlerAndRemove(key);
    }
    /// <summary>
    /// Detaches from the parent first, then runs the hook with exceptions reported to the error
    /// manager. Unity Destroy is issued only when this call ran the hook, so a second destroy()
    /// does nothing.
    /// </summary>
    public void destroy()
    {
        if (myParent != null)
        {
            myParent.removeChild(this);
        }
        myParent = null;
        bool callDestroyerResult = false;
        try
        {
            callDestroyerResult = _callDestroyer();
        }
        catch (Exception e)
        {
            GameContext.errorManager.registerException(e, "");
        }
        if (callDestroyerResult)
        {
            staticDestroy(gameObject);
        }
    }
    public static void staticDestroy(UnityEngine.Object obj, float timeDelayInSeconds = 0)
    {
        UnityEngine.Object.Destroy(obj, timeDelayInSeconds);
    }
    /// <summary>
    /// Walks up every ancestor transform without stopping and keeps the last window it meets, which
    /// is the outermost UIWindowBaseObject, or null.
    /// </summary>
    public UIWindowBaseObject getParentWindow()
    {
        UIWindowBaseObject foundWindow = null;
        Transform tempTransform = transform.parent;
        while (tempTransform != null)
        {
            UIWindowBaseObject window = tempTransform.GetComponent<UIWindowBaseObject>();
            if (window != null)
            {
                foundWindow = window;
            }
            tempTransform = tempTransform.parent;
        }
        return foundWindow;
    }
    /// <summary>
    /// Returns "window/object" using GameObject names, or just this object's name when there is no
    /// enclosing window.
    /// </summary>
    public string getFullnameAsWindowControl()
    {
        UIWindowBaseObject parentWindow = getParentWindow();
        if (parentWindow == null)
        {
            return gameObject.name;
        }
        return StringUtils.createString(parentWindow.gameObject.name, "/", gameObject.name);
    }
    /// <summary>
    /// Continues the breadth-first search seeded by findChildByNameDeep. Each dequeued object's
    /// children are checked in order and queued, so shallower matches win.
    /// </summary>
    private BaseObject internalFindChildByNameDeep(Str childName)
    {
        while (_searchTemp.Count > 0)
        {
            IIndexedCollection<BaseObject> children = _searchTemp.Dequeue().getChildren();
            for (int i = 0; i < children.GetCount(); i++)
            {
                BaseObject child = children.GetItem(i);
                if (child.getName() == childName)
                {
                    return child;
                }
                _searchTemp.Enqueue(child);
            }
        }
        return null;
    }
    public TControl findChildByNameAndTypeDeep<TControl>(Str childName) where TControl : BaseObject
    {
        return findChildByNameDeep(childName) as TControl;
    }
    public TControl findChildByNameAndTypeDeep<TControl>(string childName) where TControl : BaseObject
    {
        return findChildByNameAndTypeDeep<TControl>(Str.create(childName));
    }
    /// <summary>
    /// Breadth-first search by Str name across all descendants, checking direct children first.
    /// This object itself is never matched.
    /// </summary>
    public BaseObject findChildByNameDeep(Str childName)
    {
        _searchTemp.Clear();
        IIndexedCollection<BaseObject> children = getChildren();
        for (int i = 0; i < children.GetCount(); i++)
        {
            BaseObject child = children.GetItem(i);
            if (child.getName() == childName)
            {
                return child;
            }
            _searchTemp.Enqueue(child);
        }
        return internalFindChildByNameDeep(childName);
    }
    public void setText(string childName, string text, string value = "")
    {
        setText(Str.create(childName), text, value);
    }
    public void setTextAsIs(string childName, string text)
    {
        setTextAsIs(Str.create(childName), text);
    }
    /// <summary>
    /// Does nothing when no descendant has the name or the match is not a TextObjectTMP.
    /// </summary>
    public void setText(Str childName, string text, string value = "")
    {
        TextObjectTMP childTextObject = findChildByNameDeep(childName) as TextObjectTMP;
        if (childTextObject != null)
        {
            childTextObject.setText(text, value);
        }
    }
    public void setTextAsIs(Str childName, string text)
    {
        TextObjectTMP childTextObject = findChildByNameDeep(childName) as TextObjectTMP;
        if (childTextObject != null)
        {
            childTextObject.setTextAsIs(text);
        }
    }
    /// <summary>
    /// Splits on '/' and matches each segment against the myName of the current level's children,
    /// taking the first match. Example: "a/b" finds child a, then a's child b. Any missing segment
    /// returns null.
    /// </summary>
    public BaseObject findChildByHierarchyPath(string childName)
    {
        string[] namesSequence = childName.Split('/');
        IIndexedCollection<BaseObject> childrenOnStep = getChildren();
        BaseObject foundBaseObject = null;
        for (int i = 0; i < namesSequence.Length; i++)
        {
            foundBaseObject = null;
            Str nameOnStep = Str.create(namesSequence[i]);
            for (int childIndex = 0; childIndex < childrenOnStep.GetCount(); childIndex++)
            {
                BaseObject childOnStep = childrenOnStep.GetItem(childIndex);
                if (childOnStep.myName == nameOnStep)
                {
                    foundBaseObject = childOnStep;
                    break;
                }
            }
            if (foundBaseObject != null)
            {
                childrenOnStep = foundBaseObject.getChildren();
            }
            else
            {
                return null;
            }
        }
        return foundBaseObject;
    }    
    /// <summary>
    /// The first segment is looked up scene-wide with GameObject.Find, which only returns active
    /// objects. Each later segment goes through PositionUtils.findChildByName on the current
    /// transform, and the result is the T component on the final transform or null.
    /// </summary>
    public static T staticFindChildByNameDeep<T>(string childName) where T : BaseObject
    {
        String[] names = childName.Split('/');
        GameObject findObject = GameObject.Find(names[0]);
        if (findObject == null)
        {
            return null;
        }
        Transform currentTransform = findObject.transform;
        for (int i = 1; i < names.Length; i++)
        {
            String name = names[i];
            if (currentTransform == null)
            {
                return null;
            }
            currentTransform = PositionUtils.findChildByName(currentTransform, name);
        }
        return currentTransform != null ? currentTransform.GetComponent<T>() : null;
    }
    /// <summary>
    /// Looks only at direct children and compares the string name, unlike the Str comparisons in
    /// the deep searches.
    /// </summary>
    public BaseObject getChildByName(string childName)
    {
        IIndexedCollection<BaseObject> children = getChildren();
        for (int i = 0; i < children.GetCount(); i++)
        {
            BaseObject child = children.GetItem(i);
            if (child.name == childName) 
            {
                return child;
            }
        }
        return null;
    }
    public void _setWindowLayer(WindowsLayer windowsLayer)
    {
        myWindowsLayer = windowsLayer;
    }
    /// <summary>
    /// Adding the same object twice keeps one entry. getObjectsForDispatchPump returns null until
    /// the first add.
    /// </summary>
    public void addToDispatcherPump(BaseObject baseObject)
    {
        if (myObjectsForDispatchPump == null)
        {
            myObjectsForDispatchPump = new List<BaseObject>();
        }
        if (!myObjectsForDispatchPump.Contains(baseObject))
        {
            myObjectsForDispatchPump.Add(baseObject);
        } 
    }
    public void removeFromDispatcherPump(BaseObject baseObject)
    {
        if (myObjectsForDispatchPump == null)
        {
            return;
        }
        myObjectsForDispatchPump.Remove(baseObject);
    }
    public IReadOnlyList<BaseObject> getObjectsForDispatchPump()
    {
        return myObjectsForDispatchPump;
    }
    public bool DispatchChildren { get; set; }
    protected virtual void onApplyModifications()
    {
    }
    public void applyModifications()
    {
        onApplyModifications();
    }
    public virtual float getPreferredWidth()
    {
        return getWindowWidth();
    }
    public virtual float getPreferredHeight()
    {
        return getWindowHeight();
    }
    /// <summary>
    /// Looks up the IWindowControl component on the parent's GameObject, which is normally the
    /// parent BaseObject itself.
    /// </summary>
    private IWindowControl getParentWindowControl()
    {
        BaseObject parent = Parent;
        if (parent != null)
        {
            Transform tr = parent.transform;
            if (tr != null)
            {
                return tr.GetComponent<IWindowControl>();
            }
        }
        return null;
    }
    /// <summary>
    /// Converts a centre-based local x into a left-edge offset from the parent's left edge.
    /// Example: parent width 100, local x 30, own width 20 gives 50 + (30 - 10) = 70.
    /// </summary>
    public virtual float getWindowX()
    {
        float parentWidthHalf = 0.0f;
        IWindowControl parentWindow = getParentWindowControl();
        if (parentWindow != null)
        {
            parentWidthHalf = parentWindow.getWindowWidth() / 2.0f;
        }

        return parentWidthHalf + (transform.localPosition.x - getWindowWidth() / 2.0f);
    }
    /// <summary>
    /// Window y grows downward from the parent's top edge. Example: parent height 100, local y 10,
    /// own height 20 gives 50 - (10 + 10) = 30.
    /// </summary>
    public virtual float getWindowY()
    {
        float parentHeightHalf = 0.0f;
        IWindowControl parentWindow = getParentWindowControl();
        if (parentWindow != null)
        {
            parentHeightHalf = parentWindow.getWindowHeight() / 2.0f;
        }
        return parentHeightHalf - (transform.localPosition.y + getWindowHeight() / 2.0f);
    }
    /// <summary>
    /// Absolute x from the alignment holder minus the parent's absolute x, that is, the offset
    /// inside the parent.
    /// </summary>
    public float getControlX()
    {
        float res = getAlignmentHolder().getAbsoluteX().asFloat();
        IWindowControl parent = getParentWindowControl();
        if (parent != null)
        {
            res -= parent.getAlignmentHolder().getAbsoluteX().asFloat();
        }
        return res;
    }
    public float getControlY()
    {
        float res = getAlignmentHolder().getAbsoluteY().asFloat();
        IWindowControl parent = getParentWindowControl();
        if (parent != null)
        {
            res -= parent.getAlignmentHolder().getAbsoluteY().asFloat();
        }
        return res;
    }
    /// <summary>
    /// Inverse of getControlX: adds the parent's absolute x back before setting this object's
    /// absolute x.
    /// </summary>
    public void setControlX(float x)
    {

        IWindowControl parent = getParentWindowControl();
        if (parent != null)
        {
            x = parent.getAlignmentHolder().getAbsoluteX().asFloat() + x;
        }
        getAlignmentHolder().setAbsoluteX(x);
    }

    public void setControlY(float y)
    {
        IWindowControl parent = getParentWindowControl();
        if (parent != null)
        {
            y = parent.getAlignmentHolder().getAbsoluteY().asFloat() + y;
        }
        getAlignmentHolder().setAbsoluteY(y);
    }
    /// <summary>
    /// Inverse of getWindowX. x = 70 with parent width 100 and own width 20 gives local 70 + 10 -
    /// 50 = 30. The value goes to both the transform and the transform component.
    /// </summary>
    public virtual void setWindowX(float x)
    {
        float parentWidthHalf = 0.0f;
        IWindowControl parentWindow = getParentWindowControl();
        if (parentWindow != null)
        {
            parentWidthHalf = parentWindow.getWindowWidth() / 2.0f;
        }
        Vector3 localPos = transform.localPosition;
        transform.localPosition = new Vector3(x + (getWindowWidth() / 2.0f) - parentWidthHalf, localPos.y, localPos.z);
        TransformDataComponent.SetX(x + (getWindowWidth() / 2.0f) - parentWidthHalf);
    }
    /// <summary>
    /// Inverse of getWindowY. y = 30 with parent height 100 and own height 20 gives local -30 - 10
    /// + 50 = 10.
    /// </summary>
    public virtual void setWindowY(float y)
    {
        float parentHeightHalf = 0.0f;
        IWindowControl parentWindow = getParentWindowControl();
        if (parentWindow != null)
        {
            parentHeightHalf = parentWindow.getWindowHeight() / 2.0f;
        }
        Vector3 localPos = transform.localPosition;
        transform.localPosition = new Vector3(localPos.x, -y - getWindowHeight() / 2.0f + parentHeightHalf, localPos.z);
        TransformDataComponent.SetY(-y - getWindowHeight() / 2.0f + parentHeightHalf);
    }
    /// <summary>
    /// -1 is the "unset" sentinel. For minimums it restores the default floor of 0.0001, and for
    /// maximums it removes the limit.
    /// </summary>
    public void setMinMaxSize(float minWidth, float minHeight, float maxWidth, float maxHeight)
    {
        AlignmentHolder ah = getAlignmentHolder();
        CalcVar widthCalcVar = ah.getWidthCalcVar();
        if (NIMathUtils.equal(minWidth, -1.0f)) widthCalcVar.setMinValue(0.0001f);
        else widthCalcVar.setMinValue(minWidth);
        if (NIMathUtils.equal(maxWidth, -1.0f)) widthCalcVar.removeMaxValue();
        else widthCalcVar.setMaxValue(maxWidth);
        CalcVar heightCalcVar = ah.getHeightCalcVar();
        if (NIMathUtils.equal(minHeight, -1.0f)) heightCalcVar.setMinValue(0.0001f);
        else heightCalcVar.setMinValue(minHeight);
        if (NIMathUtils.equal(maxHeight, -1.0f)) heightCalcVar.removeMaxValue();
        else heightCalcVar.setMaxValue(maxHeight);
    }
    /// <summary>
    /// The calc var may clamp the value to its min/max, so the clamped value, not the requested
    /// one, is passed to onSetWindowWidth.
    /// </summary>
    public void setWindowWidth(float width)
    {
        var wcv = getAlignmentHolder().getWidthCalcVar();
        wcv.setValue(width);
        width = wcv.getValue();
        onSetWindowWidth(width);
    }
    /// <summary>
    /// When a previous width exists, moves the object by half the change and moves the children the
    /// other way. Example: 100 to 80 gives a delta of 10, so the object's x drops by 10 and each
    /// child's x rises by 10, leaving their world x unchanged at unit scale.
    /// </summary>
    protected virtual void onSetWindowWidth(float width)
    {
        if (myWindowWidth != -1.0f)
        {
            float deltaWidth = (myWindowWidth - width) / 2.0f;
            Vector3 localPos = transform.localPosition;
            transform.localPosition = new Vector3(localPos.x - deltaWidth, localPos.y, localPos.z);
            IIndexedCollection<BaseObject> children = getChildren();
            for(int i = children.GetCount() - 1; i >= 0; i--)
            {
                BaseObject baseObject = children.GetItem(i);
                Transform childTransform = baseObject.transform;
                Vector3 childLocalPos = childTransform.localPosition;
                childTransform.localPosition = new Vector3(childLocalPos.x + deltaWidth, childLocalPos.y, childLocalPos.z);
                EntityTransform tdc = baseObject.TransformDataComponent;
                tdc.SetX(tdc.GetX() + deltaWidth);
            }
        }
        myWindowWidth = width;
    }
    public void setWindowHeight(float height)
    {
        var hcv = getAlignmentHolder().getHeightCalcVar();
        hcv.setValue(height);
        height = hcv.getValue();
        onSetWindowHeight(height);
    }
    /// <summary>
    /// Same as the width case on the y axis. Shrinking from 100 to 80 raises the object by 10 and
    /// lowers each child by 10.
    /// </summary>
    protected virtual void onSetWindowHeight(float height)
    {
        if (myWindowHeight != -1.0f)
        {
            float deltaHeight = (myWindowHeight - height) / 2.0f;
            Vector3 localPos = transform.localPosition;
            transform.localPosition = new Vector3(localPos.x, localPos.y + deltaHeight, localPos.z);
            
            IIndexedCollection<BaseObject> children = getChildren();
            for (int i = children.GetCount() - 1; i >= 0; i--)
            {
                BaseObject baseObject = children.GetItem(i);
                Transform childTransform = baseObject.transform;
                Vector3 childLocalPos = childTransform.localPosition;
                childTransform.localPosition = new Vector3(childLocalPos.x, childLocalPos.y - deltaHeight, childLocalPos.z);
                EntityTransform tdc = baseObject.TransformDataComponent;
                tdc.SetY(tdc.GetY() - deltaHeight);
            }
        }
        myWindowHeight = height;
    }
    public virtual bool testAlphaForHit(RaycastHit hit)
    {
        return staticTestAlphaForHit(hit, hit.transform.GetComponent<Renderer>());
    }
    /// <summary>
    /// Maps the hit UV to a pixel of the main texture and rejects the hit only when that pixel's
    /// alpha is exactly 0. With no renderer, material or Texture2D, or when GetPixel throws (for
    /// example on a non-readable texture), the hit counts.
    /// </summary>
    public static bool staticTestAlphaForHit(RaycastHit hit, Renderer rend)
    {
        if (rend != null && rend.sharedMaterial != null)
        {
            Texture2D texture = rend.sharedMaterial.GetTexture(MaterialUtils._MainTex) as Texture2D;
            if (texture != null)
            {
                Vector2 pixelUV = hit.textureCoord;
                pixelUV.x *= texture.width;
                pixelUV.y *= texture.height;
                try
                {
                    Color c = texture.GetPixel((int) pixelUV.x, (int) pixelUV.y);
                    if (c.a == 0.0f)
                    {
                        return false;
                    }
                }
                catch (UnityException)
                {
                }
            }
        }
        return true;
    }
    /// <summary>
    /// Uses only the first hit that belongs to this object's physics collider, and returns false if
    /// none does. Requires a non-null collider.
    /// </summary>
    public bool testAlphaForHits(RaycastHit[] raycastHits, int raycastHitsCount)
    {
        for (int i = 0; i < raycastHitsCount; i++)
        {
            RaycastHit hit = raycastHits[i];
            if (hit.collider == getCollider().getPhysicCollider())
            {
                return testAlphaForHit(hit);
            }
        }
        return false;
    }

    public virtual float getWindowWidth()
    {
        return getAlignmentHolder().getWidthCalcVar().asFloat();
    }
    public virtual float getWindowHeight()
    {
        return getAlignmentHolder().getHeightCalcVar().asFloat();
    }
    /// <summary>
    /// Width listener: keeps the bounds' min x and sets max x to min x plus the new width, then
    /// stores the result. Example: min x -2 and new width 10 give max x 8.
    /// </summary>
    protected virtual void absoluteWListener(CalcVar calcVar, float oldValue, float newValue)
    {
        Bounds b = getBoundsForLayout();
        Vector3 m = b.min;
        Vector3 M = b.max;
        var x = m.x;
        var xM = x + newValue;
        b.min = new Vector3(x, m.y, m.z);
        b.max = new Vector3(xM, M.y, M.z);
        setMaxAABB(b);
    }

    /// <summary>
    /// Height listener: keeps min y and sets max y to min y plus the new height.
    /// </summary>
    protected virtual void absoluteHListener(CalcVar calcVar, float oldValue, float newValue)
    {
        Bounds b = getBoundsForLayout();
        Vector3 m = b.min;
        Vector3 M = b.max;
        var y = m.y;
        var yM = y + newValue;
        b.min = new Vector3(m.x, y, m.z);
        b.max = new Vector3(M.x, yM, M.z);
        setMaxAABB(b);
    }
    /// <summary>
    /// Creates the holder on first use. It wires absolute X/Y to this transform through the getter
    /// and setter below, sets a 0.0001 minimum on width and height, and hooks the width and height
    /// listeners that rewrite the cached bounds.
    /// </summary>
    public AlignmentHolder getAlignmentHolder()
    {
        if (myAlignmentHolder == null)
        {
            myAlignmentHolder = new AlignmentHolder();

            var absoluteX = myAlignmentHolder.getAbsoluteX();
            absoluteX.RealValueGetter = absoluteXGetter;
            absoluteX.RealValueSetter = absoluteXSetter;

            var absoluteY = myAlignmentHolder.getAbsoluteY();
            absoluteY.RealValueGetter = absoluteYGetter;
            absoluteY.RealValueSetter = absoluteYSetter;


            CalcVar wcv = myAlignmentHolder.getWidthCalcVar();
            wcv.setMinValue(0.0001f);
            wcv.addValueListener(absoluteWListener);

            CalcVar hcv = myAlignmentHolder.getHeightCalcVar();
            hcv.setMinValue(0.0001f);
            hcv.addValueListener(absoluteHListener);
        }
        return myAlignmentHolder;
    }
    /// <summary>
    /// Places the bounds' left edge at value. It moves the world x so that position plus min x
    /// equals value, then writes the transform component's x in local or world terms to match its
    /// mode. Does nothing once the transform component has been released.
    /// </summary>
    private void absoluteXSetter(float value)
    {
        var deltaX = value - getBoundsForLayout().min.x;
        EntityTransform tdc = TransformDataComponent;
        if (tdc != null)
        {
            transform.position = PositionUtils.setX(transform.position, deltaX);
            if (tdc.IsLocalPosition())
            {
                tdc.SetX(transform.localPosition.x);
            }
            else
            {
                tdc.SetX(deltaX);
            }
        }
    }
    /// <summary>
    /// Absolute x is the world x of the bounds' left edge, the exact inverse of the setter.
    /// </summary>
    private float absoluteXGetter()
    {
        return transform.position.x + getBoundsForLayout().min.x;
    }

    /// <summary>
    /// Unlike x, absolute y refers to the bounds' top edge (max y), consistent with y growing
    /// downward in window coordinates.
    /// </summary>
    private void absoluteYSetter(float value)
    {
        var deltaY = value - getBoundsForLayout().max.y; 
        
        EntityTransform tdc = TransformDataComponent;
        if (tdc != null)
        {
            transform.position = PositionUtils.setY(transform.position, deltaY);
            if (tdc.IsLocalPosition())
            {
                tdc.SetY(transform.localPosition.y);
            }
            else
            {
                tdc.SetY(deltaY);
            }                    
        }
    }
    private float absoluteYGetter()
    {
        return transform.position.y + getBoundsForLayout().max.y;
    }

    public void addAlignmentRule(BaseObject linkedObject, CalcRule rule)
    {
        getAlignmentHolder().addAlignmentRule(linkedObject.getAlignmentHolder(), rule);
    }
    public void removeAlignmentRules(BaseObject linkedObject)
    {
        getAlignmentHolder().removeAlignmentRules(linkedObject.getAlignmentHolder());
    }
    public bool hasAlignmentRule(BaseObject linkedObject)
    {
        return getAlignmentHolder().hasAlignmentRule(linkedObject.getAlignmentHolder());
    }
    protected CalcVar getWidthCalcVar()
    {
        return getAlignmentHolder().getWidthCalcVar(); 
    }
    protected CalcVar getHeightCalcVar()
    {
        return getAlignmentHolder().getHeightCalcVar();
    }
    /// <summary>
    /// Sets width and height from the layout bounds' extents (absolute values). When futureParent
    /// is given, it moves to the parent's world x/y, keeping z, copies the parent's absolute X/Y,
    /// and applies the transform component before and after.
    /// </summary>
    public virtual void setCalcVars(BaseObject futureParent = null)
    {
        Bounds layoutBounds = getBoundsForLayout();
		float boundsMinX = layoutBounds.min.x;
		float boundsMaxX = layoutBounds.max.x;
		float boundsMinY = layoutBounds.min.y;
		float boundsMaxY = layoutBounds.max.y;
        AlignmentHolder ah = getAlignmentHolder();

		float diffX = (boundsMaxX - boundsMinX);
        if (diffX < 0)
        {
            diffX = -diffX;
        }
		ah.getWidthCalcVar().setValue(diffX);

		float diffY = (boundsMaxY - boundsMinY);
        if (diffY < 0)
        {
            diffY = -diffY;
        }
		ah.getHeightCalcVar().setValue(diffY);
        if (futureParent != null)
        {
            TransformDataComponent.ApplyChanges();
            Vector3 pos = transform.position;
            Vector3 parentPos = futureParent.transform.position;
            transform.position = new Vector3(parentPos.x, parentPos.y, pos.z);
            AlignmentHolder parentAlignmentHolder = futureParent.getAlignmentHolder();
            ah.setAbsoluteX(parentAlignmentHolder.getAbsoluteX().asFloat());
            ah.setAbsoluteY(parentAlignmentHolder.getAbsoluteY().asFloat());
            TransformDataComponent.SetPosition(transform.localPosition);
            TransformDataComponent.ApplyChanges();                    
        }
    }
    public virtual void drawGizmos(Color color)
    {
        myGizmoColor = color;
        if(points == null)
            points = new Vector3[4];
    }
    /// <summary>
    /// Switching on creates width and height rules whose calculation is widthDelegate and
    /// heightDelegate. Switching off keeps the rules but stops addChild and removeChild from
    /// maintaining them.
    /// </summary>
    public bool AutoResize
    {
        get
        {
            return myAutoResize;
        }
        set
        {
            if (value && !myAutoResize)
            {
                myWidthRule = new CalcRule(Str.Empty, getWidthCalcVar());
                myWidthRule.delegateCalcFunction = delegate
                {
                   return widthDelegate();
                };

                myHeightRule = new CalcRule(Str.Empty, getHeightCalcVar());
                myHeightRule.delegateCalcFunction = delegate
                {
                    return heightDelegate();
                };
            }
            myAutoResize = value;
        }
    }    
    public BaseObject Parent {
        get { return myParent; }
    }
    public List<Layout> getLayouts(bool autoCreate)
    {
        if (autoCreate && myLayouts == null)
        {
            myLayouts = new List<Layout>();
        }
        return myLayouts;
    }
    public void addLayout(Layout layout)
    {
        getLayouts(true).Add(layout);
    }
    public void removeLayout(Layout layout)
    {
        List<Layout> layouts = getLayouts(false);
        if (layouts != null)
        {
            layouts.Remove(layout);
        }
    }
    public void clearLayouts()
    {
        List<Layout> layouts = getLayouts(false);
        if (layouts != null)
        {
            layouts.Clear();
        }
    }
    public List<Layout> getTailLayouts(bool autoCreate)
    {
        if (autoCreate && myTailLayouts == null)
        {
            myTailLayouts = new List<Layout>();
        }
        return myTailLayouts;
    }
    public void addTailLayout(Layout layout)
    {
        getTailLayouts(true).Add(layout);
    }
    public void removeTailLayout(Layout layout)
    {
        List<Layout> tailLayouts = getTailLayouts(false);
        if (tailLayouts != null)
        {
            tailLayouts.Remove(layout);
        }
    }
    public void clearTailLayouts()
    {
        List<Layout> tailLayouts = getTailLayouts(false);
        if (tailLayouts != null)
        {
            tailLayouts.Clear();
        }
    }
    public bool NeedRepack
    {
        get
        {
            return myNeedRepack;
        }
        set
        {
            myNeedRepack = value;
        }
    }

    public bool NeedInternalLayout
    {
        get
        {
            return myNeedInternalLayout;
        }
        set
        {
            myNeedInternalLayout = value;
        }
    }
    /// <summary>
    /// Records absolute X/Y, runs layout, and restores them, so layout can resize without moving
    /// the object's left/top edge.
    /// </summary>
    public virtual void layoutPreservingPosition()
    {
        AlignmentHolder ah = getAlignmentHolder();
		float x = ah.getAbsoluteX().getValue();
		float y = ah.getAbsoluteY().getValue();

        layout();

		ah.setAbsoluteX(x);
		ah.setAbsoluteY(y);
	}

    /// <summary>
    /// Measures itself against the parent (NeedRepack) or itself, lays out non-ignored children and
    /// pins them to absolute (0,0), then repacks, runs anchor layouts, repacks again, runs tail
    /// layouts, and finally applyModifications. Changing this order changes which sizes the layouts
    /// see.
    /// </summary>
    public virtual void layout()
    {
        if (myNeedRepack)
        {
            setCalcVars(myParent);
        }
        else
        {
            setCalcVars(this);
        }
        IIndexedCollection<BaseObject> children = getChildren();
        if (children.GetCount() > 0)
        {
            for (int i = 0; i < children.GetCount(); i++)
            {
                BaseObject child = children.GetItem(i);
                if (!child.IgnoredChildForResize)
                {
                    if(myNeedInternalLayout)
                        child.layout();
                    // Children are pinned to absolute zero before repack, so the first repack
                    // measures them from a common origin.
                    child.getAlignmentHolder().setAbsoluteX(0.0f);
                    child.getAlignmentHolder().setAbsoluteY(0.0f);
                }
            }
            if (myNeedRepack)
            {
                repack();
            }
        }

        //anchor layouts
        List<Layout> anchorLayouts = getLayouts(false);
        if (anchorLayouts != null)
        {
            for (int i = 0; i < anchorLayouts.Count; i++)
            {
                anchorLayouts[i].execute();
            }
        }

        //repack again for reset children coords to 0
        if (children.GetCount() > 0 && myNeedRepack)
        {
            repack();
        }

        //tail layouts
        List<Layout> tailLayouts = getTailLayouts(false);
        if (tailLayouts != null)
        {
            for (int i = 0; i < tailLayouts.Count; i++)
            {
                tailLayouts[i].execute();
            }
        }

        applyModifications();
    }
    /// <summary>
    /// Recomputes width and height from the children. Each delegate also rewrites the cached
    /// bounds.
    /// </summary>
    public void repack()
    {
        getWidthCalcVar().setValue(widthDelegate());
        getHeightCalcVar().setValue(heightDelegate());
    }

    /// <summary>
    /// Width spans from the leftmost point among this object and its counted children to the
    /// rightmost child edge, floored at the width minimum. Example: own left 10, children at x 12
    /// (width 5) and x 8 (width 3) give res 8, right edge 17, width 9, and new bounds min x -2, max
    /// x 11. With no counted children, the bounds are reset and 0 is returned.
    /// </summary>
    private float widthDelegate()
    {
        IIndexedCollection<BaseObject> children = getChildren();
        if (children.GetCount() == 0) return 0.0f;
        int countedChildren = 0;
        float ownLeft = getAlignmentHolder().getAbsoluteX().asFloat();
        float res = ownLeft;
        float maxRight = float.MinValue;
        for (int i = 0; i < children.GetCount(); i++)
        {
            BaseObject child = children.GetItem(i);
            if (child.IgnoredChildForResize)
            {
                continue;
            }
            countedChildren++;
            AlignmentHolder a = child.getAlignmentHolder();
            float xChild = a.getAbsoluteX().asFloat();
            if (res > xChild)
            {
                res = xChild;
            }
            float xMChild = xChild + a.getWidthCalcVar().asFloat();
            if (maxRight < xMChild)
            {
                maxRight = xMChild;
            }
        }
        if (countedChildren == 0)
        {
            setMaxAABB(new Bounds());
            return 0.0f;
        }
        float min = getWidthCalcVar().getMinValue();

        float width = maxRight - res;

        if (width < min)
        {
            width = min;
        }


        Bounds b = getBoundsForLayout();
        Vector3 bMin = b.min;
        float yMin = bMin.y;
        Vector3 bMax = b.max;
        float yMax = bMax.y;
        float newX = res - ownLeft;

        b.min = new Vector3(newX, yMin, 0f);
        b.max = new Vector3(width - newX, yMax, 0f);

        setMaxAABB(b);
        return width;
    }
    /// <summary>
    /// Height is the lowest child bottom (measured downward as -absY + height) plus own top,
    /// floored at the minimum. Bounds then run from -height to 0 in y. Example: own top 0 and a
    /// child at absY -2 with height 5 give height 7 and y bounds -7 to 0.
    /// </summary>
    private float heightDelegate()
    {
        IIndexedCollection<BaseObject> children = getChildren();
        if (children.GetCount() == 0) return 0.0f;
        int countedChildren = 0;
        float ownTop = getAlignmentHolder().getAbsoluteY().asFloat();
        float maxBottom = float.MinValue;
        for (int i = 0; i < children.GetCount(); i++)
        {
            BaseObject child = children.GetItem(i);
            if (child.IgnoredChildForResize)
            {
                continue;
            }
            countedChildren++;
            AlignmentHolder a = child.getAlignmentHolder();
			float yMChild = -a.getAbsoluteY().asFloat() + a.getHeightCalcVar().asFloat();
            if (maxBottom < yMChild)
            {
                maxBottom = yMChild;
            }
        }
        if (countedChildren == 0)
        {
            setMaxAABB(new Bounds());
            return 0.0f;
        }
        float min = getHeightCalcVar().getMinValue();

        float height = maxBottom + ownTop;

        if (height < min)
        {
            height = min;
        }


        Bounds b = getBoundsForLayout();
        Vector3 bMin = b.min;
        float xMin = bMin.x;
        Vector3 bMax = b.max;
        float xMax = bMax.x;
        b.min = new Vector3(xMin, -height, 0f);
        b.max = new Vector3(xMax, 0f, 0f);

        setMaxAABB(b);
        return height;
    }
    protected void _report(string msg)
    {
        GameContext.GetLogger(LogLevel.debug)?.Log("blue", msg);
    }
    /// <summary>
    /// Logs the name, the type and each used entity component's own report between separator lines
    /// at debug level.
    /// </summary>
    public virtual void report()
    {
        _report("***************************************");
        _report("name = " + name);
        _report("type = " + this.GetType());
        Entity entity = getEntity();
        if (entity != null)
        {
            EntityList<ComponentKey> usedComponents = entity.getUsedComponents();
            for (int i = 0; i < usedComponents.GetCount(); i++)
            {
                usedComponents.get(i).report();
            }
        }
        _report("***************************************");
    }
    public bool _debug_isDebugInfoEnabled()
    {
        return myShowDebugInfo;
    }
    public TextObjectTMP _debug_getTextInfo()
    {
        return myDebugTextInfo;
    }
    /// <summary>
    /// Hiding deactivates the text if it exists. Showing creates and attaches it on the first call
    /// only.
    /// </summary>
    public virtual void _debug_showTextInfo(bool bShow)
    {
        myShowDebugInfo = bShow;
        if (!bShow)
        {
            if (myDebugTextInfo != null)
            {
                myDebugTextInfo.setActive(false);
            }
            return;
        }
        if (myDebugTextInfo == null)
        {
            myDebugTextInfo = TextObjectTMPClass.build("info", string.Empty, strNormalFont);
            myDebugTextInfo.setFontSize(0.2f);
            addChild(myDebugTextInfo);
        }
    }
    /// <summary>
    /// For objects flagged composite at init, returns the largest local z of any non-tech part,
    /// including each part's own result, with 0 as the floor. Other objects return 0.
    /// </summary>
    public float calculateBottomLocalZ()
    {
        if (myIsCompositeFromInit)
        {
            var localZ = 0f;
            IReadOnlyList<SequencePart> parts = getParts();
            for (int i = 0; i < parts.Count; ++i)
            {
                var child = parts[i].mySequencePart;
                if (child != null && !isTechPartType(child.PartType))
                {
                    var childLocalZ = child.transform.localPosition.z + child.calculateBottomLocalZ();
                    if (childLocalZ > localZ)
                    {
                        localZ = childLocalZ;
                    }
                }
            }
            return localZ;
        }
        return 0f;
    }
    /// <summary>
    /// Checks the parts recursively before this object's own part type.
    /// </summary>
    public bool hasPartType(PartTypeEnum partType)
    {
        IReadOnlyList<SequencePart> parts = getParts();
        for (int i = 0; i < parts.Count; ++i)
        {
            if (parts[i].mySequencePart.hasPartType(partType))
            {
                return true;
            }
        }
        if (PartType == partType)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Like calculateMaxAABB but includes every non-null part regardless of type or active state. A
    /// leaf contributes its frame AABB only when its own type matches, and returns empty bounds
    /// otherwise.
    /// </summary>
    public Bounds calculateMaxAABBForPartType(PartTypeEnum partType)
    {
        if (myIsCompositeFromInit)
        {
            Bounds res = new Bounds();
            IReadOnlyList<SequencePart> parts = getParts();
            float minX = float.MaxValue;
            float minY = float.MaxValue;
            float maxX = float.MinValue;
            float maxY = float.MinValue;
            bool isAnyPart = false;
            for (int i = 0; i < parts.Count; ++i)
            {
                BaseObject child = parts[i].mySequencePart;
                if (child != null)
                {
                    isAnyPart = true;

                    Vector3 childPosition = child.transform.localPosition;
                    Vector3 childScale = child.transform.localScale;
                    Bounds childBounds = child.calculateMaxAABBForPartType(partType);
                    // A part with no matching bounds is placed at its origin and not at its local
                    // position, so it adds the point (0,0) to the union.
                    if (childBounds == new Bounds())
                    {
                        childPosition.x = 0;
                        childPosition.y = 0;
                    }
                    float childBoundsMinX;
                    float childBoundsMaxX;
                    if (childScale.x > 0)
                    {
                        childBoundsMinX = childPosition.x + childBounds.min.x * childScale.x;
                        childBoundsMaxX = childPosition.x + childBounds.max.x * childScale.x;
                    } else {
                        childBoundsMaxX = childPosition.x + childBounds.min.x * childScale.x;
                        childBoundsMinX = childPosition.x + childBounds.max.x * childScale.x;
                    }
                    float childBoundsMinY;
                    float childBoundsMaxY;
                    if (childScale.y > 0)
                    {
                        childBoundsMinY = childPosition.y + childBounds.min.y * childScale.y;
                        childBoundsMaxY = childPosition.y + childBounds.max.y * childScale.y;
                    } else {
                        childBoundsMaxY = childPosition.y + childBounds.min.y * childScale.y;
                        childBoundsMinY = childPosition.y + childBounds.max.y * childScale.y;
                    }
                    if (minX > childBoundsMinX)
                    {
                        minX = childBoundsMinX;
                    }
                    if (maxX < childBoundsMaxX)
                    {
                        maxX = childBoundsMaxX;
                    }
                    if (minY > childBoundsMinY)
                    {
                        minY = childBoundsMinY;
                    }
                    if (maxY < childBoundsMaxY)
                    {
                        maxY = childBoundsMaxY;
                    }
                }
            }
            if (!isAnyPart)
            {
                minX = 0;
                minY = 0;
                maxX = 0;
                maxY = 0;
            }
            res.min = new Vector3(minX, minY, 0);
            res.max = new Vector3(maxX, maxY, 0);
            return res;
        }
        if (PartType == partType)
        {
            return calculateFrameAABB();
        }
        return new Bounds();
    }
    /// <summary>
    /// For init-composite objects, unions the bounds of active, non-tech, non-indicator parts in
    /// this object's local space, scaling each child's bounds by its local scale. Negative scale
    /// swaps min and max: position 10, bounds -1 to 3 and scale -2 give 4 to 12. With no qualifying
    /// part, the frame AABB is used. The result is cached in myMaxAABB.
    /// </summary>
    public virtual Bounds calculateMaxAABB()
    {
        if (myIsCompositeFromInit)
        {
            Bounds res = new Bounds();
            IReadOnlyList<SequencePart> parts = getParts();
            float minX = float.MaxValue;
            float minY = float.MaxValue;
            float maxX = float.MinValue;
            float maxY = float.MinValue;
            bool isAnyPart = false;
            for (int i = 0; i < parts.Count; ++i)
            {
                BaseObject child = parts[i].mySequencePart;
                // Parts that are tech types, indicators or not deeply active do not count toward
                // the bounds.
                if (child != null && !isTechPartType(child.PartType) && child.myPartType != PartTypeEnum.indicator && child.isActiveDeeply())
                {
                    isAnyPart = true;

                    Vector3 localPos = child.transform.localPosition;
                    Vector3 localScale = child.transform.localScale;
                    Bounds childBounds = child.calculateMaxAABB();
                    if (childBounds == new Bounds())
                    {
                        localPos.x = 0;
                        localPos.y = 0;
                    }

                    float localBoundsMinX;
                    float localBoundsMaxX;
                    if (localScale.x > 0)
                    {
                        localBoundsMinX = localPos.x + childBounds.min.x * localScale.x;
                        localBoundsMaxX = localPos.x + childBounds.max.x * localScale.x;
                    } else {
                        localBoundsMaxX = localPos.x + childBounds.min.x * localScale.x;
                        localBoundsMinX = localPos.x + childBounds.max.x * localScale.x;
                    }

                    float localBoundsMinY;
                    float localBoundsMaxY;

                    if (localScale.y > 0)
                    {
                        localBoundsMinY = localPos.y + childBounds.min.y * localScale.y;
                        localBoundsMaxY = localPos.y + childBounds.max.y * localScale.y;
                    } else {
                        localBoundsMaxY = localPos.y + childBounds.min.y * localScale.y;
                        localBoundsMinY = localPos.y + childBounds.max.y * localScale.y;
                    }

                    if (minX > localBoundsMinX)
                    {
                        minX = localBoundsMinX;
                    }

                    if (maxX < localBoundsMaxX)
                    {
                        maxX = localBoundsMaxX;
                    }

                    if (minY > localBoundsMinY)
                    {
                        minY = localBoundsMinY;
                    }

                    if (maxY < localBoundsMaxY)
                    {
                        maxY = localBoundsMaxY;
                    }
                }
            }
            if (!isAnyPart)
            {
                myMaxAABB = calculateFrameAABB();
                return myMaxAABB;
            }
            res.min = new Vector3(minX, minY, 0);
            res.max = new Vector3(maxX, maxY, 0);
            setMaxAABB(res);
        }
        else
        {
            myMaxAABB = calculateFrameAABB();
        }
        return myMaxAABB;
    }
    public void setMaxAABB(Bounds bounds)
    {
        myMaxAABB = bounds;
    }
    protected Bounds getMaxAABB()
    {
        return myMaxAABB;
    }
    /// <summary>
    /// The base frame AABB is just the cache, so for a non-composite object calculateMaxAABB
    /// returns what was last stored. Subclasses override this with real frame bounds.
    /// </summary>
    public virtual Bounds calculateFrameAABB()
    {
        return myMaxAABB;
    }

    protected void setFrameAABB(Bounds bounds)
    {
        myMaxAABB = bounds;
    }
    /// <summary>
    /// Composite objects (parts present at runtime) use the part union. Others use the frame
    /// bounds.
    /// </summary>
    protected Bounds getBoundsForLayout()
    {
        if (isComposite())
        {
            return calculateMaxAABB();
        }
        return calculateFrameAABB();
    }
    public void enableDD(bool enableDragDrop)
    {
        myDDEnabled = enableDragDrop;
    }
    public void setDDListeners(ActionHandler startDD, DragDelegate dragDD, ActionHandler stopDD)
    {
        myStartDragDelegate = startDD;
        myDragDelegate = dragDD;
        myStopDragDelegate = stopDD;
    }
    public void setName(Str name)
    {
        myName = name;
    }
    public Str getName()
    {
        return myName;
    }
    public virtual BaseObject getPart(Str sequenceName)
    {
        return null;
    }
    /// <summary>
    /// Searches direct children (not getParts) and returns the first one whose type matches.
    /// </summary>
    public BaseObject getPart(PartTypeEnum partType)
    {
        if (myChildren != null)
        {
            for (int i = 0; i < myChildren.GetCount(); i++)
            {
                BaseObject child = myChildren.Contains(i);
                if (child.myPartType == partType)
                {
                    return child;
                }
            }
        }
        return null;
    }
    public bool isCompositeFromInit()
    {
        return myIsCompositeFromInit;
    }
    /// <summary>
    /// Runtime check based on getParts, independent of the myIsCompositeFromInit flag.
    /// </summary>
    public bool isComposite()
    {
        return getParts().Count > 0;
    }
    public void _sys_setCompositeFromInit(bool isComposite)
    {
        myIsCompositeFromInit = isComposite;
    }
    public virtual IReadOnlyList<SequencePart> getParts()
    {
        return EMPTYParts;
    }
    public virtual BaseObject getPartByType(PartTypeEnum partType, bool silently = false)
    {
        return null;
    }
    public virtual void addPart(Str partName
                                , BaseObject part
                                , Vector3 localPosition
                                , PartTypeEnum partType = PartTypeEnum.normal
                                , bool independent = false
                                , bool ignoreParentSequenceAndCameraChanges = false)
    {
    }
    public virtual void removePart(BaseObject part)
    {
    }
    /// <summary>
    /// Schedules, for each forced-up part, a job with delay 0 that sets its local z to the
    /// CalculateZ difference between the next layer at the part's bottom and the current layer at
    /// parentY. The recursion into parts happens immediately. Dead parts are skipped when the job
    /// runs.
    /// </summary>
    public void updateUpPartsPosition(int layer, float parentY)
    {
		if (myForceUpParts != null)
		{
			for (int i = 0; i < myForceUpParts.Count; i++)
			{
				BaseObject upPart = myForceUpParts[i].mySequencePart;
				GameContext.jobProcessor.Schedule(0, delegate
				{
					if (upPart.isAlive())
					{
						Bounds upPartBounds = upPart.calculateFrameAABB();
						float oldLocalZ = EntityTransform.CalculateZ(layer, parentY);
						float nextLocalZ = EntityTransform.CalculateZ(layer + 1, parentY + upPartBounds.min.y);
						Vector3 pos = upPart.transform.localPosition;
						upPart.transform.localPosition = new Vector3(pos.x, pos.y, nextLocalZ - oldLocalZ);
					}
				}, "up correction " + i);
			}
		}
        if (isComposite() == true)
        {
            IReadOnlyList<SequencePart> parts = getParts();
            for (int i = 0; i < parts.Count; i++)
            {
                BaseObject child = parts[i].mySequencePart;
                child.updateUpPartsPosition(layer, parentY);
            }
        }
    }
    /// <summary>
    /// The scale from the transform component is applied only for init-composite objects. The
    /// min/max getters below follow the same rule.
    /// </summary>
    public float getBoundsMaxX(EntityTransform tdc)
    {
        if (tdc != null && myIsCompositeFromInit)
        {
            return calculateMaxAABB().max.x * tdc.GetScaleX();
        }
        return calculateMaxAABB().max.x;
    }
    public float getBoundsMaxY(EntityTransform tdc)
    {
        if (tdc != null && myIsCompositeFromInit)
        {
            return calculateMaxAABB().max.y * tdc.GetScaleY();
        }
        return calculateMaxAABB().max.y;
    }

    public float getBoundsMinX(EntityTransform tdc)
    {
        if (tdc != null && myIsCompositeFromInit)
        {
            return calculateMaxAABB().min.x * tdc.GetScaleX();
        }
        return calculateMaxAABB().min.x;
    }
    public float getBoundsMinY(EntityTransform tdc)
    {
        if (tdc != null && myIsCompositeFromInit)
        {
            return calculateMaxAABB().min.y * tdc.GetScaleY();
        }
        return calculateMaxAABB().min.y;
    }
    public float getFrameRightX(EntityTransform tdc)
    {
        return tdc.GetX() + getBoundsMaxX(tdc);
    }
    public float getFrameLeftX(EntityTransform tdc)
    {
        return tdc.GetX() +getBoundsMinX(tdc);
    }
    public float getFrameTopY(EntityTransform tdc)
    {
        return tdc.GetY() + getBoundsMaxY(tdc);
    }
    /// <summary>
    /// Returns the midpoint of the bounds offset by the transform component's x. Bounds -2 to 6 at
    /// x 5 give 5 + (6 - 4) = 7.
    /// </summary>
    public float getFrameCenterX(EntityTransform tdc)
    {
        float maxX = getBoundsMaxX(tdc);
        float minX = getBoundsMinX(tdc);
        return tdc.GetX() + (maxX - (maxX - minX)/2);
    }
    public float getFrameCenterY(EntityTransform tdc)
    {
        float maxY = getBoundsMaxY(tdc);
        float minY = getBoundsMinY(tdc);
        return tdc.GetY() + (maxY - (maxY - minY)/2);
    }
    public float getFrameWidth(EntityTransform tdc)
    {
        return (getBoundsMaxX(tdc) - getBoundsMinX(tdc));
    }
    public float getFrameHeight(EntityTransform tdc)
    {
        return (getBoundsMaxY(tdc) - getBoundsMinY(tdc));
    }

    public bool Visible
    {
        get
        {
            return myVisible;
        }
        set
        {
            myVisible = value;
            _sys_setEnabled();
        }
    }
    /// <summary>
    /// Stores the flag and toggles the collider for every part type except hotzone, which keeps its
    /// collider state. It then calls the _sys_setEnabled hook.
    /// </summary>
    public virtual void setEnabled(bool isEnabled)
    {
        myEnabled = isEnabled;
        if (myCollider != null)
        {
            if (myPartType != PartTypeEnum.hotzone || myPartType == PartTypeEnum.bounds || myPartType == PartTypeEnum.blockerBounds)
            {
                myCollider.Enabled = myEnabled;
            }
        }
        _sys_setEnabled();
    }
    public virtual bool isEnabled()
    {
        return myEnabled;
    }
    protected virtual void _sys_setEnabled()
    {
    }
    public virtual Str getAnimatorType()
    {
        return null;
    }
    public virtual bool _sys_stopFinalization(ActionHandler endOfAnimation, SequenceSwitchType sequenceSwitchType = SequenceSwitchType.Normal)
    {
        return true;
    }
    /// <summary>
    /// Two boxes placed by their positions intersect if a corner test succeeds in either direction.
    /// </summary>
    public static bool areIntersected(Vector2 pos1, Bounds bounds1, Vector2 pos2, Bounds bounds2)
    {
        return _areIntersected(pos1, bounds1, pos2, bounds2) || _areIntersected(pos2, bounds2, pos1, bounds1);
    }
    /// <summary>
    /// Tests whether any of the four corners of box 1 lies within box 2, including the edges: min
    /// corner, max corner, then the two mixed corners.
    /// </summary>
    private static bool _areIntersected(Vector2 pos1, Bounds bounds1, Vector2 pos2, Bounds bounds2)
    {
        float xMin1 = bounds1.min.x + pos1.x;
        float xMax1 = bounds1.max.x + pos1.x;
        float yMin1 = bounds1.min.y + pos1.y;
        float yMax1 = bounds1.max.y + pos1.y;

        float xMin2 = bounds2.min.x + pos2.x;
        float xMax2 = bounds2.max.x + pos2.x;
        float yMin2 = bounds2.min.y + pos2.y;
        float yMax2 = bounds2.max.y + pos2.y;

        bool minXInside = xMin1 >= xMin2 && xMin1 <= xMax2;
        bool minYInside = yMin1 >= yMin2 && yMin1 <= yMax2;
        if (minXInside && minYInside)
        {
            return true;
        }

        bool maxXInside = xMax1 >= xMin2 && xMax1 <= xMax2;
        bool maxYInside = yMax1 >= yMin2 && yMax1 <= yMax2;
        if (maxXInside && maxYInside)
        {
            return true;
        }

        if ((minXInside && maxYInside) || (maxXInside && minYInside))
        {
            return true;
        }
        
        return false;
    }
    /// <summary>
    /// The holder wraps VIEW's renderer, and its process delegate always returns true, so the
    /// darken and parent/effect colour calls are never skipped for it. The entity's renderer
    /// component is pointed back at this object.
    /// </summary>
    public void initializeRendererHolder()
    {
        rendererHolder = new RendererHolder(myView.GetComponent<Renderer>(), TransformDataComponent, delegate
        {
            return true;
        });
        myEntity.get<RendererComponent>(RendererComponent.index).baseObject = this;
    }
    /// <summary>
    /// Bisects the segment p0-p1 using raycasts against the part's alpha, keeping p1 on the hit
    /// side. It stops when the span is under 0.05, so a span of length 1 takes 5 halvings.
    /// </summary>
    private static Vector2 findPartBoundsIntersection(BaseObject part, Vector2 p0, Vector2 p1)
    {
        while (true)
        {
            float dist = (p1 - p0).magnitude;
            if (dist < 0.05f)
            {
                return p1;
            }

            Vector2 pm = p0 + (p1 - p0) / 2;
            int raycastHitsCount = WindowManager.raycast(pm.x, pm.y, 0.0f, false, -5);
            if (part.testAlphaForHits(WindowManager.getRaycastHits(), raycastHitsCount))
            {
                p1 = pm;
            }
            else
            {
                p0 = pm;
            }
        }
    }
    /// <summary>
    /// Requires bounds parts on both objects. After the bounds overlap, it bisects from worker
    /// toward actor to find the actor's opaque edge, checks that point is opaque on the worker too,
    /// bisects back to find the worker's edge, and returns the gap between the two edge points as
    /// offsetPoint.
    /// </summary>
    public bool areBoundsIntersects(BaseObject actor, out bool bCheckedByBounds, out Vector2 offsetPoint)
    {
        bCheckedByBounds = false;
        offsetPoint = Vector2.zero;
        BaseObject workerBoundsPart = getPartByType(PartTypeEnum.bounds);
        if (workerBoundsPart != null)
        {
            bCheckedByBounds = true;
            Bounds workerBounds = workerBoundsPart.calculateMaxAABB();
            BaseObject actorBoundsPart = actor.getPartByType(PartTypeEnum.bounds);
            if (actorBoundsPart != null)
            {
                Bounds actorBounds = actorBoundsPart.calculateMaxAABB();
                Vector2 actorPosition = actorBoundsPart.transform.position;
                Vector2 workerPosition = workerBoundsPart.transform.position;
                if (areIntersected(actorPosition, actorBounds, workerPosition, workerBounds))
                {
                    Vector2 pointIntersectedActors =
                        findPartBoundsIntersection(actorBoundsPart, workerPosition, actorPosition);

                    int raycastHitsCount =
                        WindowManager.raycast(pointIntersectedActors.x, pointIntersectedActors.y, 0.0f, false, -5);
                    if (workerBoundsPart.testAlphaForHits(WindowManager.getRaycastHits(), raycastHitsCount))
                    {
                        Vector2 pointIntersectedWorkers =
                            findPartBoundsIntersection(workerBoundsPart, actorPosition, workerPosition);

                        offsetPoint = pointIntersectedActors - pointIntersectedWorkers;
                        return true;
                    }
                }
            }
        }
        return false;
    }
    public virtual void captureWheelEvent(float wheelValue, IEvent evt)
    {
    }
    public virtual void bubbleWheelEvent(float wheelValue, IEvent evt)
    {
    }
    public virtual void captureMousePressEvent(bool isLeftMouse, bool isPressed, IEvent evt)
    {
    }
    public virtual void bubbleMousePressEvent(bool isLeftMouse, bool isPressed, IEvent evt)
    {
    }
    public virtual void captureLeftClickEvent(IEvent leftClickEvent)
    {
    }
    public virtual void bubbleLeftClickEvent(IEvent leftClickEvent)
    {
    }
    /// <summary>
    /// Runs the shortcut's actions from last registered to first. Returns true only when the list
    /// exists and is non-empty after running.
    /// </summary>
    private bool processShortcutAction(Str shortcut)
    {
        if (myShortcuts != null)
        {
            PooledList<ActionHandler> actions = myShortcuts[shortcut];
            if (actions != null)
            {
                for (int i = actions.GetCount() - 1; i >= 0; i--)
                {
                    ActionHandler action = actions.Contains(i);
                    action();
                }
                return actions.GetCount() != 0;
            }
        }
        return false;
    }
    /// <summary>
    /// Duplicate actions are allowed and each runs separately.
    /// </summary>
    public void addShortcutDelegate(Str shortcut, ActionHandler action)
    {
        if (myShortcuts == null)
        {
            myShortcuts = new HashMap<Str, PooledList<ActionHandler>>(false, "");
        }
        PooledList<ActionHandler> actions = myShortcuts[shortcut];
        if (actions == null)
        {
            actions = new PooledList<ActionHandler>(4, false, "");
            myShortcuts.Put(shortcut, actions);
        }
        actions.Add(action);
    }
    public void removeShortcutDelegate(Str shortcut, ActionHandler action)
    {
        if (myShortcuts != null)
        {
            PooledList<ActionHandler> actions = myShortcuts[shortcut];
            if (actions != null)
            {
                actions.Remove(action);
            }
        }
    }
    public void removeShortcutDelegates(Str shortcut)
    {
        if (myShortcuts != null)
        {
            PooledList<ActionHandler> actions = myShortcuts[shortcut];
            if (actions != null)
            {
                actions.Clear();
            }
        }
    }
    /// <summary>
    /// Assumes the event is a ShortcutEvent. Propagation stops when any action ran.
    /// </summary>
    public virtual void captureShortcutEvent(IEvent shortcutEvent)
    {
        if (processShortcutAction((shortcutEvent as EventDispatcher.ShortcutEvent).shortcut))
        {
            shortcutEvent.setStopPropagation(true);
        }
    }
    public virtual void bubbleShortcutEvent(IEvent shortcutEvent)
    {
    }
    public virtual void captureRightClickEvent(IEvent rightClickEvent)
    {
    }
    public virtual void bubbleRightClickEvent(IEvent rightClickEvent)
    {
    }
    public virtual void captureHoverEnterEvent(IEvent hoverEnterEvent)
    {
    }
    public virtual void bubbleHoverEnterEvent(IEvent hoverEnterEvent)
    {
    }
    public virtual void captureHoverLeaveEvent(IEvent hoverLeaveEvent)
    {
    }
    public virtual void bubbleHoverLeaveEvent(IEvent hoverLeaveEvent)
    {
    }
    public virtual void captureDDStartEvent(IEvent ddStartEvent)
    {
    }
    /// <summary>
    /// Records the start position for drag offsets. Collider suppression starts only when a start
    /// delegate is set, and the destroy hook turns it off again.
    /// </summary>
    public virtual void bubbleDDStartEvent(IEvent ddStartEvent)
    {
        myStartDDPosition = TransformDataComponent.GetPosition2D();
        if (myStartDragDelegate != null)
        {
			GameContext.windowManager.SuppressColliders = true;
            myStartDragDelegate();
        }
    }
    public virtual void captureDDDragEvent(Vector2 offsetValue, IEvent ddDragEvent)
    {
    }
    /// <summary>
    /// Adds the delta to the transform component and applies it at once.
    /// </summary>
    public void moveTo(Vector2 delta)
    {
        EntityTransform tdc = TransformDataComponent;
        tdc.SetX(tdc.GetX() + delta.x);
        tdc = TransformDataComponent;
        tdc.SetY(tdc.GetY() + delta.y);
        TransformDataComponent.ApplyChanges();
    }
    /// <summary>
    /// Snaps to the nearest of five points: a grid node and the four half-step diagonal points
    /// around it, with the first one kept on ties. With step 1 and input (1.3, 0.2), the node is
    /// (1,0), which ties with (1.5,0.5) at squared distance 0.13, so (1,0) wins.
    /// </summary>
    public static Vector2 positionByMagnet(float px, float py)
    {
        float newX = px;
        float newY = py;
        float gridStepX = LevelObject.gridStepX;
        float gridStepY = LevelObject.gridStepY;

        float halfX = (gridStepX * 0.5f);
        float halfY = (gridStepY * 0.5f);

        // Pushing the value half a step away from zero before truncation rounds to the nearest
        // node on both sides of zero.
        if (newX < 0) newX -= gridStepX * 0.5f;
        else if (newX > 0) newX += gridStepX * 0.5f;

        if (newY < 0) newY -= gridStepY * 0.5f;
        else if (newY > 0) newY += gridStepY * 0.5f;

        int stepX = (int)(newX / gridStepX);

        int stepY = (int)(newY / gridStepY);

        newX = stepX * gridStepX;
        newY = stepY * gridStepY;

        myGridPoints[0] = new Vector2(newX, newY);
        myGridPoints[1] = new Vector2(newX - halfX, newY - halfY);

        myGridPoints[2] = new Vector2(newX + halfX, newY - halfY);
        
        myGridPoints[3] = new Vector2(newX - halfX, newY + halfY);
        
        myGridPoints[4] = new Vector2(newX + halfX, newY + halfY);

        float minDist2 = float.MaxValue;
        
        int resIndex = -1;
        for (int i = 0; i < myGridPoints.Length; i++)
        {
            Vector2 p = myGridPoints[i];
            float curDist2 = VectorMath.distanceSqr(px, py, p.x, p.y);

            if (curDist2 < minDist2)
            {
                minDist2 = curDist2;
                resIndex = i;
            }

        }
        Vector2 bestPoint = myGridPoints[resIndex];
        newX = bestPoint.x;
        newY = bestPoint.y;
        return new Vector2(newX, newY);
    }
    /// <summary>
    /// Handles only drags targeting this object. The screen offset is divided by the level scale:
    /// start (2,3), offset (10,0) and scale 5 give (4,3). A drag delegate receives the delta from
    /// the current position. Otherwise the position is set and applied directly.
    /// </summary>
    public virtual void bubbleDDDragEvent(Vector2 offsetValue, IEvent ddDragEvent)
    {
        if (myDDEnabled && !isMoving)
        {
            if (ddDragEvent.getTarget() == this)
            {
                float x = myStartDDPosition.x + offsetValue.x / LevelObject.levelScale;
                float y = myStartDDPosition.y + offsetValue.y / LevelObject.levelScale;
                Vector2 targetPos = new Vector2(x, y);
                if (LevelObject.magnet)
                {
                    targetPos = positionByMagnet(x, y);
                }
                if (myDragDelegate != null)
                {
                    myDragDelegate(targetPos - TransformDataComponent.GetPosition2D(), this);                   
                }
                else
                {
                    TransformDataComponent.SetX(targetPos.x);
                    TransformDataComponent.SetY(targetPos.y);
                    TransformDataComponent.ApplyChanges();
                }
            }
        }
    }
    public virtual void captureDDStopEvent(IEvent ddDragEvent)
    {
    }
    /// <summary>
    /// Calls the stop delegate only for drags targeting this object while drag and drop is enabled.
    /// </summary>
    public virtual void bubbleDDStopEvent(IEvent ddDragEvent)
    {
        if (myDDEnabled && ddDragEvent.getTarget() == this)
        {
            if (myStopDragDelegate != null)
            {
                myStopDragDelegate();
            }
        }
    }
    /// <summary>
    /// Fires this object's wheel delegate, then the window events handler's if it is another
    /// object, reporting each exception separately so one failure does not block the rest. It ends
    /// with the virtual bubble hook.
    /// </summary>
    public void _sys_bubbleWheelEvent(float wheelValue, IEvent evt)
    {
        if (myOnMouseWheelDelegate != null)
        {
            try
            {
                myOnMouseWheelDelegate(wheelValue);
            }
            catch (Exception e)
            {
                GameContext.errorManager.registerException(e, "");
            }
        }
        if (myWindowEventsHandler != this && myWindowEventsHandler.myOnMouseWheelDelegate != null)
        {
            try
            {
                myWindowEventsHandler.myOnMouseWheelDelegate(wheelValue);
            }
            catch (Exception e)
            {
                GameContext.errorManager.registerException(e, "");
            }
        }
        bubbleWheelEvent(wheelValue, evt);

    }
    public void _sys_bubbleHoverEnterEvent(IEvent hoverEnterEvent)
    {
        bubbleHoverEnterEvent(hoverEnterEvent);

    }
    public void _sys_bubbleHoverLeaveEvent(IEvent hoverLeaveEvent)
    {
        bubbleHoverLeaveEvent(hoverLeaveEvent);

    }

    public void _sys_bubbleLeftClickEvent(IEvent leftClickEvent)
    {
        bubbleLeftClickEvent(leftClickEvent);

    }
    public void _sys_bubbleRightClickEvent(IEvent rightClickEvent)
    {
        bubbleRightClickEvent(rightClickEvent);
    }
    public void _sys_raycastEnter()
    {
    }
    public virtual void serializeExtra(JsonSerializer serializer)
    {
    }
    public virtual void unSerializeExtra(JsonSerializer serializer)
    {
    }
    /// <summary>
    /// Appends a capture delegate. The same delegate may be added more than once and then fires
    /// once per entry.
    /// </summary>
    public void addCaptureListener(IEventType eventObject, ValueCallback<IEvent> eventDelegate)
    {
        if (myCaptureEventListeners == null)
        {
            myCaptureEventListeners = new HashMap<IEventType, PooledList<ValueCallback<IEvent>>>(false, "");
        }
        PooledList<ValueCallback<IEvent>> delegates = myCaptureEventListeners[eventObject];
        if (delegates == null)
        {
            delegates = new PooledList<ValueCallback<IEvent>>(4, false, "");
            myCaptureEventListeners.Put(eventObject, delegates);
        }
        delegates.Add(eventDelegate);
    }
    public void removeCaptureListener(IEventType eventObject, ValueCallback<IEvent> eventDelegate)
    {
        if (myCaptureEventListeners != null)
        {
            PooledList<ValueCallback<IEvent>> delegates = myCaptureEventListeners[eventObject];
            if (delegates != null)
            {
                delegates.Remove(eventDelegate);
            }
        }
    }
    /// <summary>
    /// Replaces every capture delegate for the event type with this single one.
    /// </summary>
    public void setCaptureListener(IEventType eventObject, ValueCallback<IEvent> eventDelegate)
    {
        if (myCaptureEventListeners == null)
        {
            myCaptureEventListeners = new HashMap<IEventType, PooledList<ValueCallback<IEvent>>>(false, "");
        }
        PooledList<ValueCallback<IEvent>> delegates = myCaptureEventListeners[eventObject];
        if (delegates == null)
        {
            delegates = new PooledList<ValueCallback<IEvent>>(4, false, "");
            myCaptureEventListeners.Put(eventObject, delegates);
        }
        delegates.Clear();
        delegates.Add(eventDelegate);
    }
    public void clearBubbleListeners(IEventType eventObject)
    {
        getBubbleListener(eventObject).Clear();
    }
    /// <summary>
    /// Creates the map and an empty list for the type when missing, so it never returns null.
    /// clearBubbleListeners and addBubbleListener depend on that.
    /// </summary>
    public PooledList<ValueCallback<IEvent>> getBubbleListener(IEventType eventObject)
    {
        if (myBubbleEventListeners == null)
        {
            myBubbleEventListeners = new HashMap<IEventType, PooledList<ValueCallback<IEvent>>>(false, "");
        }
        PooledList<ValueCallback<IEvent>> delegates = myBubbleEventListeners[eventObject];
        if (delegates == null)
        {
            delegates = new PooledList<ValueCallback<IEvent>>(4, false, "");
            myBubbleEventListeners.Put(eventObject, delegates);
        }
        return delegates;
    }
    public void setBubbleListener(IEventType eventObject, ValueCallback<IEvent> eventDelegate)
    {
        PooledList<ValueCallback<IEvent>> delegates = getBubbleListener(eventObject);
        delegates.Clear();
        delegates.Add(eventDelegate);
    }

    public void addBubbleListener(IEventType eventObject, ValueCallback<IEvent> eventDelegate)
    {
        getBubbleListener(eventObject).Add(eventDelegate);
    }
    public void removeBubbleListener(IEventType eventObject, ValueCallback<IEvent> eventDelegate)
    {
        if (myBubbleEventListeners != null)
        {
            PooledList<ValueCallback<IEvent>> delegates = myBubbleEventListeners[eventObject];
            if (delegates != null)
            {
                delegates.Remove(eventDelegate);
            }
        }
    }
    /// <summary>
    /// The delegates are copied backwards and then read backwards, so they fire in registration
    /// order, and listeners may add or remove themselves during dispatch. The event object itself
    /// is the lookup key. The copy buffer is static and shared by every object and by both phases:
    /// the snapshot goes on top of it, so a listener may dispatch again, and it is trimmed off
    /// even when a listener throws.
    /// </summary>
    public void _sys_captureEvent(IEvent eventObject)
    {
        // Every snapshotted delegate runs; the loop does not consult the event's stop-propagation
        // state.
        if (myCaptureEventListeners != null && myCaptureEventListeners.Count > 0)
        {
            IEventType iEventType = eventObject as IEventType;
            PooledList<ValueCallback<IEvent>> delegates = myCaptureEventListeners[iEventType];
            if (delegates != null)
            {
                int start = myEventDelegatesToProcess.size();

                for (int i = delegates.GetCount() - 1; i >= 0; i--)
                {
                    myEventDelegatesToProcess.add(delegates.Contains(i));
                }

                try
                {
                    for (int i = myEventDelegatesToProcess.size() - 1; i >= start; i--)
                    {
                        myEventDelegatesToProcess.get(i)(eventObject);
                    }
                }
                finally
                {
                    while (myEventDelegatesToProcess.size() > start)
                    {
                        myEventDelegatesToProcess.removeAt(myEventDelegatesToProcess.size() - 1);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Same snapshot scheme as the capture phase, applied to the bubble map. It is virtual, so
    /// subclasses can wrap the dispatch.
    /// </summary>
    public virtual void _sys_bubbleEvent(IEvent eventObject)
    {
        if (myBubbleEventListeners != null && myBubbleEventListeners.Count > 0)
        {
            IEventType iEventType = eventObject as IEventType;
            PooledList<ValueCallback<IEvent>> delegates = myBubbleEventListeners[iEventType];
            if (delegates != null)
            {
                int start = myEventDelegatesToProcess.size();

                for (int i = delegates.GetCount() - 1; i >= 0; i--)
                {
                    myEventDelegatesToProcess.add(delegates.Contains(i));
                }

                try
                {
                    for (int i = myEventDelegatesToProcess.size() - 1; i >= start; i--)
                    {
                        myEventDelegatesToProcess.get(i)(eventObject);
                    }
                }
                finally
                {
                    while (myEventDelegatesToProcess.size() > start)
                    {
                        myEventDelegatesToProcess.removeAt(myEventDelegatesToProcess.size() - 1);
                    }
                }
            }
        }
    }
    public void setEventMask(BaseObject eventMask)
    {
        myEventMask = eventMask;
    }
    /// <summary>
    /// Pattern shared by every render property below: the getter falls back to a fixed default
    /// without a renderer holder, and the setter writes the holder, recurses into non-tech parts
    /// and particles, and sets the dirty flags. Nothing reaches the GPU until updateShader.
    /// </summary>
    public bool isBlending
    {
        get { return myRendererHolder != null && myRendererHolder._IsBlending; }
        set
        {
            if (myRendererHolder != null)
            {
                myRendererHolder._IsBlending = value;
            }
            IReadOnlyList<SequencePart> children = getParts();
            for (int i = 0; i < children.Count; ++i)
            {
                BaseObject child = children[i].mySequencePart;
                if (!isTechPartType(child.PartType))
                {
                    child.isBlending = value;
                    myNeedUpdateChildren = true;
                }
            }
            ParticlesComponent particleSystemComp = getEntity().get<ParticlesComponent>(ParticlesComponent.index);
            if (particleSystemComp != null)
            {
                ItemList<ParticlesObject> particles = particleSystemComp.EnsureParticles();
                for (int i = 0; i < particles.size(); ++i)
                {
                    particles.get(i).isBlending = value;
                    myNeedUpdateParticles = true;
                }
            }
        }
    }

    public int stencilMask
    {
        get
        {
            if (myRendererHolder != null)
            {
                return myRendererHolder._StencilMask;
            }
            return -1;
        }
        set
        {
            if (myRendererHolder != null)
            {
                myRendererHolder._StencilMask = value;
            }
            IReadOnlyList<SequencePart> children = getParts();
            for (int i = 0; i < children.Count; ++i)
            {
                BaseObject child = children[i].mySequencePart;
                if (!isTechPartType(child.PartType))
                {
                    child.stencilMask = value;
                    myNeedUpdateChildren = true;
                }
            }
            ParticlesComponent particleSystemComp = getEntity().get<ParticlesComponent>(ParticlesComponent.index);
            if (particleSystemComp != null)
            {
                ItemList<ParticlesObject> particles = particleSystemComp.EnsureParticles();
                for (int i = 0; i < particles.size(); ++i)
                {
                    particles.get(i).stencilMask = value;
                    myNeedUpdateParticles = true;
                }
            }
        }
    }
    public int stencilComp
    {
        get
        {
            if (myRendererHolder != null)
            {
                return myRendererHolder._StencilComp;
            }
            return -1;
        }
        set
        {
            if (myRendererHolder != null)
            {
                myRendererHolder._StencilComp = value;
            }
            IReadOnlyList<SequencePart> children = getParts();
            for (int i = 0; i < children.Count; ++i)
            {
                BaseObject child = children[i].mySequencePart;
                if (!isTechPartType(child.PartType))
                {
                    child.stencilComp = value;
                    myNeedUpdateChildren = true;
                }
            }
            ParticlesComponent particleSystemComp = getEntity().get<ParticlesComponent>(ParticlesComponent.index);
            if (particleSystemComp != null)
            {
                ItemList<ParticlesObject> particles = particleSystemComp.EnsureParticles();
                for (int i = 0; i < particles.size(); ++i)
                {
                    particles.get(i).stencilComp = value;
                    myNeedUpdateParticles = true;
                }
            }
        }
    }
    public bool isOutline
    {
        get
        {
            return myRendererHolder != null && myRendererHolder._isOutline;
        }
        set
        {
            if (myRendererHolder != null)
            {
                myRendererHolder._isOutline = value;
            }
            IReadOnlyList<SequencePart> children = getParts();
            for (int i = 0; i < children.Count; ++i)
            {
                BaseObject child = children[i].mySequencePart;
                if (!isTechPartType(child.PartType))
                {
                    child.isOutline = value;
                    myNeedUpdateChildren = true;
                }
            }
            ParticlesComponent particleSystemComp = getEntity().get<ParticlesComponent>(ParticlesComponent.index);
            if (particleSystemComp != null)
            {
                ItemList<ParticlesObject> particles = particleSystemComp.EnsureParticles();
                for (int i = 0; i < particles.size(); ++i)
                {
                    particles.get(i).isOutline = value;
                    myNeedUpdateParticles = true;
                }
            }
        }
    }
    public Color outlineColor
    {
        get
        {
            if (myRendererHolder != null)
            {
                return myRendererHolder._outlineColor;
            }
            return Color.red;
        }
        set
        {
            if (myRendererHolder != null)
            {
                myRendererHolder._outlineColor = value;
            }
            IReadOnlyList<SequencePart> children = getParts();
            for (int i = 0; i < children.Count; ++i)
            {
                BaseObject child = children[i].mySequencePart;
                if (!isTechPartType(child.PartType))
                {
                    child.outlineColor = value;
                    myNeedUpdateChildren = true;
                }
            }
            ParticlesComponent particleSystemComp = getEntity().get<ParticlesComponent>(ParticlesComponent.index);
            if (particleSystemComp != null)
            {
                ItemList<ParticlesObject> particles = particleSystemComp.EnsureParticles();
                for (int i = 0; i < particles.size(); ++i)
                {
                    particles.get(i).outlineColor = value;
                    myNeedUpdateParticles = true;
                }
            }
        }
    }
    public int SrcMode
    {
        get
        {
            if (myRendererHolder != null)
            {
                return myRendererHolder._SrcMode;
            }
            return 5;
        }
        set
        {
            // For init-composite objects the blend mode is not stored on their own holder, only
            // pushed to parts and particles. DstMode below follows the same rule.
            if (this.isCompositeFromInit() == false)
            {
                if (myRendererHolder != null)
                {
                    myRendererHolder._SrcMode = value;
                }
            }
            IReadOnlyList<SequencePart> children = getParts();
            for (int i = 0; i < children.Count; ++i)
            {
                BaseObject child = children[i].mySequencePart;
                if (!isTechPartType(child.PartType))
                {
                    child.SrcMode = value;
                    myNeedUpdateChildren = true;
                }
            }
            ParticlesComponent particleSystemComp = getEntity().get<ParticlesComponent>(ParticlesComponent.index);
            if (particleSystemComp != null)
            {
                ItemList<ParticlesObject> particles = particleSystemComp.EnsureParticles();
                for (int i = 0; i < particles.size(); ++i)
                {
                    particles.get(i).SrcMode = value;
                    myNeedUpdateParticles = true;
                }
            }
        }
    }
    public int DstMode
    {
        get
        {
            if (myRendererHolder != null)
            {
                return myRendererHolder._DstMode;
            }
            return 1;
        }
        set
        {
            if (this.isCompositeFromInit() == false)
            {
                if (myRendererHolder != null)
                {
                    myRendererHolder._DstMode = value;
                }
            }
            IReadOnlyList<SequencePart> children = getParts();
            for (int i = 0; i < children.Count; ++i)
            {
                BaseObject child = children[i].mySequencePart;
                if (!isTechPartType(child.PartType))
                {
                    child.DstMode = value;
                    myNeedUpdateChildren = true;
                }
            }
            ParticlesComponent particleSystemComp = getEntity().get<ParticlesComponent>(ParticlesComponent.index);
            if (particleSystemComp != null)
            {
                ItemList<ParticlesObject> particles = particleSystemComp.EnsureParticles();
                for (int i = 0; i < particles.size(); ++i)
                {
                    particles.get(i).DstMode = value;
                    myNeedUpdateParticles = true;
                }
            }
        }
    }
    public float alpha
    {
        get
        {
            if (myRendererHolder != null)
            {
                return myRendererHolder._alpha;
            }
            return 1f;
        }
        set
        {
            if (myRendererHolder != null)
            {
                myRendererHolder._alpha = value;
            }
            IReadOnlyList<SequencePart> children = getParts();
            for (int i = 0; i < children.Count; ++i)
            {
                BaseObject child = children[i].mySequencePart;
                if (!isTechPartType(child.PartType))
                {
                    child.alpha = value;
                    myNeedUpdateChildren = true;
                }
            }
            ParticlesComponent particleSystemComp = getEntity().get<ParticlesComponent>(ParticlesComponent.index);
            if (particleSystemComp != null)
            {
                ItemList<ParticlesObject> particles = particleSystemComp.EnsureParticles();
                for (int i = 0; i < particles.size(); ++i)
                {
                    particles.get(i).alpha = value;
                    myNeedUpdateParticles = true;
                }
            }
        }
    }
    public Vector4 HSBA
    {
        get
        {
            if (myRendererHolder != null)
            {
                return myRendererHolder._HSBA;
            }
            return RendererHolder.DefaultHSBA;
        }
        set
        {
            if (myRendererHolder != null)
            {
                myRendererHolder._HSBA = value;
            }
            IReadOnlyList<SequencePart> children = getParts();
            for (int i = 0; i < children.Count; ++i)
            {
                BaseObject child = children[i].mySequencePart;
                if (!isTechPartType(child.PartType))
                {
                    child.HSBA = value;
                    myNeedUpdateChildren = true;
                }
            }
            ParticlesComponent particleSystemComp = getEntity().get<ParticlesComponent>(ParticlesComponent.index);
            if (particleSystemComp != null)
            {
                ItemList<ParticlesObject> particles = particleSystemComp.EnsureParticles();
                for (int i = 0; i < particles.size(); ++i)
                {
                    particles.get(i).HSBA = value;
                    myNeedUpdateParticles = true;
                }
			}
		}
	}
	/// <summary>
	/// Reads the holder's darken state, or false without a holder.
	/// </summary>
	public bool isDarken {
		get { return myRendererHolder != null && myRendererHolder.isDarken; }
	}
	/// <summary>
	/// Sets the flag on this object and every child (not parts). While a holder exists, true adds
	/// the object to the static registry and, only when the add succeeds, registers a destroy
	/// handler that removes it again.
	/// </summary>
	public bool isBlockDarken {
		get { return myIsBlockDarken; }
		set {
			myIsBlockDarken = value;
			if (rendererHolder != null) {
				if (value) {
					if (blockedDarkenBaseObjects.Add(this)) {
						addDestroyHandler(new HookHandler(delegate {
							blockedDarkenBaseObjects.Remove(this);
						}));
					}
				} else {
					blockedDarkenBaseObjects.Remove(this);
				}
			}
			if (myChildren != null) {
				for (int i = myChildren.GetCount() - 1; i >= 0; i--) {
					myChildren.Contains(i).isBlockDarken = value;
				}
			}
		}
	}
	/// <summary>
	/// Clears darken and refreshes the shader for every registered object's holder. It relies on
	/// each registered object still having its holder.
	/// </summary>
	public static void clearDarkenFromNotAffected() {
		for (int i = blockedDarkenBaseObjects.GetCount() - 1; i >= 0; i--) {
			RendererHolder r = blockedDarkenBaseObjects.Contains(i).rendererHolder;
			r.clearDarken();
			r._updateShader();
		}
	}
	/// <summary>
	/// Refuses and returns false when blocked, when darken is disabled by config, or when the
	/// holder's process delegate declines. Otherwise it propagates like the other render setters
	/// and returns true.
	/// </summary>
	public virtual bool setDarken(bool darken, bool forcedMode = false) {
		if (isBlockDarken || !ConfigConstants.AllowDarken()) {
			return false;
		}
		if (myRendererHolder != null) {
			if (!myRendererHolder.myNeedProcessDelegate()) {
				return false;
			}
			myRendererHolder._setDarken(darken, forcedMode);
		}
		IReadOnlyList<SequencePart> children = getParts();
		for (int i = 0; i < children.Count; ++i) {
			BaseObject child = children[i].mySequencePart;
			if (!isTechPartType(child.PartType)) {
				child.setDarken(darken, forcedMode);
				myNeedUpdateChildren = true;
			}
		}
		ParticlesComponent particleSystemComp = getEntity().get<ParticlesComponent>(ParticlesComponent.index);
		if (particleSystemComp != null) {
			ItemList<ParticlesObject> particles = particleSystemComp.EnsureParticles();
			for (int i = 0; i < particles.size(); ++i) {
				particles.get(i).setDarken(darken, forcedMode);
				myNeedUpdateParticles = true;
			}
		}
		return true;
	}
	/// <summary>
	/// Skipped entirely when a holder exists and declines processing. Without a holder, the value
	/// still propagates to parts and particles. setEffectHSBA, setParentRGBT and setEffectRGBT use
	/// the same gate.
	/// </summary>
	public void setParentHSBA(Vector4 hsba) {
		if (myRendererHolder != null && !myRendererHolder.myNeedProcessDelegate()) {
			return;
		}
		if (myRendererHolder != null) {
			myRendererHolder._setParentHSBA(hsba);
		}
		IReadOnlyList<SequencePart> children = getParts();
		for (int i = 0; i < children.Count; ++i) {
			BaseObject child = children[i].mySequencePart;
			if (!isTechPartType(child.PartType)) {
				child.setParentHSBA(hsba);
				myNeedUpdateChildren = true;
			}
		}
		ParticlesComponent particleSystemComp = getEntity().get<ParticlesComponent>(ParticlesComponent.index);
		if (particleSystemComp != null) {
			ItemList<ParticlesObject> particles = particleSystemComp.EnsureParticles();
			for (int i = 0; i < particles.size(); ++i) {
				particles.get(i).setParentHSBA(hsba);
				myNeedUpdateParticles = true;
			}
		}
	}
	public void setEffectHSBA(Vector4 hsba) {
		if (myRendererHolder != null && !myRendererHolder.myNeedProcessDelegate()) {
			return;
		}
		if (myRendererHolder != null) {
			myRendererHolder._setEffectHSBA(hsba);
		}
		IReadOnlyList<SequencePart> children = getParts();
		for (int i = 0; i < children.Count; ++i) {
			BaseObject child = children[i].mySequencePart;
			if (!isTechPartType(child.PartType)) {
				child.setEffectHSBA(hsba);
				myNeedUpdateChildren = true;
			}
		}
		ParticlesComponent particleSystemComp = getEntity().get<ParticlesComponent>(ParticlesComponent.index);
		if (particleSystemComp != null) {
			ItemList<ParticlesObject> particles = particleSystemComp.EnsureParticles();
			for (int i = 0; i < particles.size(); ++i) {
				particles.get(i).setEffectHSBA(hsba);
				myNeedUpdateParticles = true;
			}
		}
	}
	/// <summary>
	/// The setter writes this holder's RGBT but passes the value to parts and particles as their
	/// parent RGBT, not as their own.
	/// </summary>
	public Vector4 RGBT {
		get {
			if (myRendererHolder != null) {
				return myRendererHolder._RGBT;
			}
			return RendererHolder.DefaultRGBT;
		}
		set {
			if (myRendererHolder != null) {
				myRendererHolder._RGBT = value;
			}
			IReadOnlyList<SequencePart> children = getParts();
			for (int i = 0; i < children.Count; ++i) {
				BaseObject child = children[i].mySequencePart;
				if (!isTechPartType(child.PartType)) {
					child.setParentRGBT(value);
					myNeedUpdateChildren = true;
				}
			}
			ParticlesComponent particleSystemComp = getEntity().get<ParticlesComponent>(ParticlesComponent.index);
			if (particleSystemComp != null) {
				ItemList<ParticlesObject> particles = particleSystemComp.EnsureParticles();
				for (int i = 0; i < particles.size(); ++i) {
					particles.get(i).setParentRGBT(value);
					myNeedUpdateParticles = true;
				}
			}
		}
	}
	/// <summary>
	/// Adds the hue change to this holder, each non-tech part and each particle system, so one call
	/// can register it at many levels.
	/// </summary>
	public void addHueChange(HueChange hueChange) {
		if (myRendererHolder != null) {
			myRendererHolder._addHueChange(hueChange);
		}
		IReadOnlyList<SequencePart> children = getParts();
		for (int i = 0; i < children.Count; ++i) {
			BaseObject child = children[i].mySequencePart;
			if (!isTechPartType(child.PartType)) {
				child.addHueChange(hueChange);
				myNeedUpdateChildren = true;
			}
		}
		ParticlesComponent particleSystemComp = getEntity().get<ParticlesComponent>(ParticlesComponent.index);
		if (particleSystemComp != null) {
			ItemList<ParticlesObject> particles = particleSystemComp.EnsureParticles();
			for (int i = 0; i < particles.size(); ++i) {
				particles.get(i).addHueChange(hueChange);
				myNeedUpdateParticles = true;
			}
		}
	}
	public void setParentRGBT(Vector4 rgbt) {
		if (myRendererHolder != null && !myRendererHolder.myNeedProcessDelegate()) {
			return;
		}
		if (myRendererHolder != null) {
			myRendererHolder._setParentRGBT(rgbt);
		}
		IReadOnlyList<SequencePart> children = getParts();
		for (int i = 0; i < children.Count; ++i) {
			BaseObject child = children[i].mySequencePart;
			if (!isTechPartType(child.PartType)) {
				child.setParentRGBT(rgbt);
				myNeedUpdateChildren = true;
			}
		}
		ParticlesComponent particleSystemComp = getEntity().get<ParticlesComponent>(ParticlesComponent.index);
		if (particleSystemComp != null) {
			ItemList<ParticlesObject> particles = particleSystemComp.EnsureParticles();
			for (int i = 0; i < particles.size(); ++i) {
				particles.get(i).setParentRGBT(rgbt);
				myNeedUpdateParticles = true;
			}
		}
	}
	public void setEffectRGBT(Vector4 rgbt) {
		if (myRendererHolder != null && !myRendererHolder.myNeedProcessDelegate()) {
			return;
		}
		if (myRendererHolder != null) {
			myRendererHolder._setEffectRGBT(rgbt);
		}
		IReadOnlyList<SequencePart> children = getParts();
		for (int i = 0; i < children.Count; ++i) {
			BaseObject child = children[i].mySequencePart;
			if (!isTechPartType(child.PartType)) {
				child.setEffectRGBT(rgbt);
				myNeedUpdateChildren = true;
			}
		}
		ParticlesComponent particleSystemComp = getEntity().get<ParticlesComponent>(ParticlesComponent.index);
		if (particleSystemComp != null) {
			ItemList<ParticlesObject> particles = particleSystemComp.EnsureParticles();
			for (int i = 0; i < particles.size(); ++i) {
				particles.get(i).setEffectRGBT(rgbt);
				myNeedUpdateParticles = true;
			}
		}
	}
	public Vector4 getEffectRGBT() {
		if (myRendererHolder != null) {
			return myRendererHolder._getEffectRGBT();
		}
		return RendererHolder.DefaultRGBT;
	}
	public Vector4 getEffectHSBA() {
		if (myRendererHolder != null) {
			return myRendererHolder._getEffectHSBA();
		}
		return RendererHolder.DefaultHSBA;
	}
	public List<HueChange> HueChangeList {
		get {
			if (myRendererHolder != null) {
				return myRendererHolder._HueChangeList;
			}
			return null;
		}
		set {
			if (myRendererHolder != null) {
				myRendererHolder._HueChangeList = value;
			}
			IReadOnlyList<SequencePart> children = getParts();
			for (int i = 0; i < children.Count; ++i) {
				BaseObject child = children[i].mySequencePart;
				if (!isTechPartType(child.PartType)) {
					child.HueChangeList = value;
					myNeedUpdateChildren = true;
				}
			}
			ParticlesComponent particleSystemComp = getEntity().get<ParticlesComponent>(ParticlesComponent.index);
			if (particleSystemComp != null) {
				ItemList<ParticlesObject> particles = particleSystemComp.EnsureParticles();
				for (int i = 0; i < particles.size(); ++i) {
					particles.get(i).HueChangeList = value;
					myNeedUpdateParticles = true;
				}
			}
		}
	}
	/// <summary>
	/// Refreshes this holder, then all parts (tech parts included) and particles, but only when a
	/// setter marked them dirty, and clears those flags.
	/// </summary>
	public virtual void updateShader() {
		if (myRendererHolder != null) {
			myRendererHolder._updateShader();
		}
		if (myNeedUpdateChildren) {
			IReadOnlyList<SequencePart> children = getParts();
			for (int i = 0; i < children.Count; ++i) {
				children[i].mySequencePart.updateShader();
			}
			myNeedUpdateChildren = false;
		}
		if (myNeedUpdateParticles) {
			ParticlesComponent particleSystemComp = getEntity().get<ParticlesComponent>(ParticlesComponent.index);
			if (particleSystemComp != null) {
				ItemList<ParticlesObject> particles = particleSystemComp.EnsureParticles();
				for (int i = 0; i < particles.size(); ++i) {
					particles.get(i).updateShader();
				}
			}
			myNeedUpdateParticles = false;
		}
    }
    public void showWindow()
    {
        onShowWindow();
    }
    public void hideWindow()
    {
        onHideWindow();
    }
    protected virtual void onShowWindow()
    {
    }
    protected virtual void onHideWindow()
    {
    }

    /// <summary>
    /// Walks all descendants, not baseObject itself. TMP text children get stencil values on their
    /// font's shared material, which other text using that material also sees. Other children with
    /// a holder get stencil comparison and mask through the properties and an immediate shader
    /// refresh.
    /// </summary>
    public static void setStencilMask(BaseObject baseObject, int stencilMask, bool isStencilActive = true)
    {
        baseObject.forEachChildren(delegate (BaseObject child)
        {
            TextObjectTMP tmpChild = child as TextObjectTMP;
            if (tmpChild != null)
            {
                if (isStencilActive)
                {
                    tmpChild.getTextMesh().fontSharedMaterial.SetInt(MaterialUtils._Stencil, stencilMask);
                    tmpChild.getTextMesh().fontSharedMaterial.SetInt(MaterialUtils._StencilComp, (int)CompareFunction.Equal);
                }
                else
                {
                    tmpChild.getTextMesh().fontSharedMaterial.SetInt(MaterialUtils._Stencil, 0);
                    tmpChild.getTextMesh().fontSharedMaterial.SetInt(MaterialUtils._StencilComp, (int)CompareFunction.Disabled);
                }
            }
            else if (child.rendererHolder != null)
            {
                if (isStencilActive)
                {
                    child.stencilComp = (int)CompareFunction.Equal;
                    child.stencilMask = stencilMask;
                }
                else
                {
                    child.stencilComp = (int)CompareFunction.Disabled;
                    child.stencilMask = 0;
                }
                child.updateShader();
            }
            return true;
        }, true);
    }
    /// <summary>
    /// Looks for a layout whose target equals the child, first in the parent's anchor layouts and
    /// then in its tail layouts. Requires the child to have a parent, and returns null when no
    /// layout matches.
    /// </summary>
    public static Layout getObjectLayout(BaseObject child)
    {
        BaseObject parent = child.Parent;
        List<Layout> layouts = parent.getLayouts(false);
        if (layouts != null)
        {
            for (int i = 0; i < layouts.Count; i++)
            {
                if (layouts[i].What.Equals(child))
                {
                    return layouts[i];
                }
            }
        }
        layouts = parent.getTailLayouts(false);
        if (layouts != null)
        {
            for (int i = 0; i < layouts.Count; i++)
            {
                if (layouts[i].What.Equals(child))
                {
                    return layouts[i];
                }
            }
        }
        
        return null;
    }
}
}
