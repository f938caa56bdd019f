/*
 * Keeps the UI window stack and turns raw mouse and keyboard input into UI events on each frame.
 * Windows sit in eight WindowsLayer objects indexed by WindowType, and each layer has its own Z
 * base; the add, remove and top-window queries walk these layers from the highest index down.
 * _tick casts a ray from the mouse and maps the physics colliders it hits to BaseObjects through
 * the registered collider table. It drops hits hidden by event masks, then sends hover, wheel,
 * press, click and drag events up the ancestor chain of the nearest remaining object. After that
 * it polls the keys and drains the queued shortcuts. _sys_setup builds the main, minimal, visible
 * and game-screen containers, which are resized on serializer events once initialize has run; blur
 * and fog overlays, a pool of dimming hide screens and a static parking place share the remaining
 * state.
 */
using App;
using App.Processing;
using Collections;
using Components;
using Core;
using Events;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.logic;
using ni.serialization;
using ni.tween;
using ni.tween.ease;
using ni.ui.alignment;
using ni.utils;
using ni.utils.colliders;
using ni.utils.material;
using ni.utils.math;
using ni.utils.mesh;
using ni.utils.str;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using static ni.ui.EventDispatcher;
using Entity = Core.Entity;

namespace ni.ui
{
    public class WindowManager
    {
        public const float MINIMAL_WINDOW_SIZE = 0.0001f;
        public static readonly Str str_window_close = Str.create("window.close");
        /// <summary>
        /// Global darken state; setDarkenAllObject compares a request against it to skip repeats,
        /// and stores the new value after switching.
        /// </summary>
        public static bool isDarkenMode = false;

        /// <summary>
        /// Hit buffer shared by the per-frame mouse raycast in _tick and the static raycast helper;
        /// each call overwrites it, and with 100 slots at most 100 hits are reported per cast.
        /// </summary>
        private static readonly RaycastHit[] myRaycastHits = new RaycastHit[100];
        /// <summary>
        /// Objects accepted from the latest mouse raycast, nearest first; myRaycastObjectHits holds
        /// the hit that produced each entry at the same index.
        /// </summary>
        private static readonly ItemList<BaseObject> myRaycastObjects = new ItemList<BaseObject>(100);
        private static readonly RaycastHit[] myRaycastObjectHits = new RaycastHit[100];
        /// <summary>
        /// One layer per WindowType. A layer's list position must equal the enum's integer value,
        /// because addWindow, getLayerZBase and the updating helpers index this list by casting the
        /// type.
        /// </summary>
        private readonly List<WindowsLayer> myLayers = new List<WindowsLayer>();

        /// <summary>
        /// Number of valid entries in myRaycastHits from the latest _tick raycast; slots past this
        /// count hold stale hits from earlier casts.
        /// </summary>
        private int myRaycastHitsCount;

        /// <summary>
        /// Nearest hit not hidden by an event mask, with its object; _tick resets both to an empty
        /// hit and null when nothing is hovered.
        /// </summary>
        private RaycastHit myTopRaycastHit;
        private BaseObject myTopBaseObject;

        /// <summary>
        /// Colliders hit by this frame's mouse ray, rebuilt by each _tick that gets past the
        /// UI-pointer check; hasCollision, getCollision and the mask test read it.
        /// </summary>
        private readonly Dictionary<Collider, RaycastHit> myHoveredColliders = new Dictionary<Collider, RaycastHit>();
        /// <summary>
        /// Colliders listed here are skipped before any lookup in _tick, so they never hover, click
        /// or block anything beneath them.
        /// </summary>
        private readonly HashSet<Collider> myIgnoredColliders = new HashSet<Collider>();
        /// <summary>
        /// Links a physics collider to the BaseCollider that owns it; _tick treats a null lookup
        /// result as a hit with no listener and ignores it.
        /// </summary>
        private readonly HashMap<Collider, BaseCollider> myColliders = new HashMap<Collider, BaseCollider>(true, "WindowManager.myColliders");

        /// <summary>
        /// Factories keyed by window file path; openWindow and addWindowAsComponent use one when
        /// present instead of building the window by type.
        /// </summary>
        private readonly Dictionary<Str, IBaseObjectFabric> myWindowFactories = new Dictionary<Str, IBaseObjectFabric>();

        /// <summary>
        /// Shortcut names queued by _sys_dispatchShortcutEvent; they are dispatched and then
        /// cleared only at the end of a _tick that is not cut short by the UI-pointer check.
        /// </summary>
        private readonly ItemList<Str> myShortcutJobs = new ItemList<Str>(8);

        /// <summary>
        /// Window whose ancestor chain gets shortcut events first; it falls back to the main
        /// visible window when it is cleared.
        /// </summary>
        private BaseObject myFocusBaseObject;
        /// <summary>
        /// Last window announced as on top by afterRemoveWindow, kept so that onWindowOnTopEvent
        /// fires only when the top window actually changes.
        /// </summary>
        private BaseObject myOnTopWindow;

        private NIContainer myMainAppWindow;
        private NIContainer myMainMinimalAppWindow;
        private NIContainer myMainVisibleAppWindow;
        private NIContainer myGameScreenWindow;
        private NIContainer myCenterPlaceHolder;
        /// <summary>
        /// Z base for each layer, indexed by WindowType value; layers added later in the
        /// constructor get smaller values, going from 900 down to 10.
        /// </summary>
        private static readonly float[] LayerZBase = new float[]
        {
            900f, 500f, 400f, 300f, 200f, 100f, 50f, 10f
        };

        /// <summary>
        /// Root that park attaches objects to. The ancestor walks stop at it, so neither it nor its
        /// own parents ever receive dispatched mouse events.
        /// </summary>
        private static BaseObject ParkingPlace;
        private static readonly EventRouter staticEventRouter = GameContext.eventRouter;
        private static readonly Vector3 RAYCAST_DIRECTION = new Vector3(0, 0, 1);

        /// <summary>
        /// Input state captured by _tick. The two pressed flags keep the previous frame's buttons
        /// until near the end of _tick, which is how press and release edges are found.
        /// </summary>
        private float myScrollWheelInput;
        private bool myLBPressed;
        /// <summary>
        /// Set when a button goes down while the pointer is over an EventSystem UI element; cleared
        /// once the pointer is off UI with both buttons up.
        /// </summary>
        private bool myMouseLockedByUI;
        private bool myRBPressed;
        private bool myLBClicked;
        private bool myRBClicked;
        /// <summary>
        /// While set, hasCollision reports no hit, which also makes every masked object count as
        /// hidden; _tick clears it when either button is released.
        /// </summary>
        private bool suppressColliders = false;

        private const string str_MouseScrollWheel = "Mouse ScrollWheel";

        //левая
        private BaseObject myLeftMouseObject;
        //правая
        private BaseObject myRightMouseObject;

        /// <summary>
        /// Nearest hovered object followed by its ancestors up to the parking place; index 0 is the
        /// object itself, which the click logic compares against.
        /// </summary>
        private readonly ItemList<BaseObject> myHoveredStack = new ItemList<BaseObject>(8);
        /// <summary>
        /// Scratch list reused by the ancestor walks, mask checks and shortcut dispatch; its
        /// contents hold only until the next helper fills it.
        /// </summary>
        private readonly ItemList<BaseObject> myTempStack = new ItemList<BaseObject>(8);
        private BaseObject myHoveredObject;
        //точка начала драга
        private Vector3 myDragMousesPosition;
        private BaseObject myDraggedObject;
        /// <summary>
        /// Objects passed to park while a parking place existed; isParked reads this set.
        /// </summary>
        private static readonly HashSet<BaseObject> myParkers = new HashSet<BaseObject>();
        /// <summary>
        /// Reused origin vector for the static raycast helper, so a cast allocates no new vector.
        /// </summary>
        private static Vector3 rayBegin;
        private static readonly RaycastComparer raycastComparer = new RaycastComparer();
        private bool myKeyBlock;
        /// <summary>
        /// Default hit handed out by hasCollision when it reports no collision.
        /// </summary>
        private static readonly RaycastHit EMPTY_HIT = new RaycastHit();
        /// <summary>
        /// Down state for each KeyCode, indexed by the enum's integer value; _tick compares it with
        /// Input.GetKey to turn polling into KeyDown and KeyUp edges.
        /// </summary>
        private static readonly ItemList<bool> myPressedKeys = new ItemList<bool>(101);
        /// <summary>
        /// Every KeyCode value, filled once in the constructor and walked by the key poll in _tick.
        /// </summary>
        private static readonly ItemList<KeyCode> myAllKeyCodes = new ItemList<KeyCode>(101);

        /// <summary>
        /// Sorts hits by ascending distance, so index 0 is the hit nearest the ray origin.
        /// </summary>
        private class RaycastComparer : IComparer<RaycastHit>
        {
            public int Compare(RaycastHit x, RaycastHit y)
            {
                return x.distance.CompareTo(y.distance);
            }
        }

        //pair: window -> hideScreen
        private static readonly KeyedRegistry<BaseObject, BaseObject> myHideScreenWindowStack = new KeyedRegistry<BaseObject, BaseObject>(false, "");
        /// <summary>
        /// Pool of hide screens, all stored under the white-pixel key; created on first use by
        /// createHideScreens.
        /// </summary>
        private static HashMap<Str, List<BaseObject>> myHideScreens;

        /// <summary>
        /// Builds an optional opening tween for a window; a null result means the window opens with
        /// no tween.
        /// </summary>
        public delegate ITween TweenFabricDelegate(BaseObject baseObject);

        /// <summary>
        /// Handle given to every WindowsLayer; it exposes this manager and the private
        /// focus-clearing removal without making that removal public.
        /// </summary>
        public class InternalFunctions
        {
            private readonly WindowManager myManager;

            public InternalFunctions(WindowManager manager)
            {
                myManager = manager;
            }

            public WindowManager getWindowManager()
            {
                return myManager;
            }

            public void removeWindow(BaseObject window)
            {
                myManager._sys_removeWindow(window);
            }
        }

        /// <summary>
        /// Builds the eight layers in WindowType order, with the same handle for all of them. Modal
        /// and other flags vary per layer; each Z base comes from getLayerZBase.
        /// </summary>
        public WindowManager()
        {
            InternalFunctions func = new InternalFunctions(this);
            myLayers.Add(new WindowsLayer(func, getLayerZBase(WindowType.Main), false, true));
            myLayers.Add(new WindowsLayer(func, getLayerZBase(WindowType.HUD)));
            myLayers.Add(new WindowsLayer(func, getLayerZBase(WindowType.Form)));
            myLayers.Add(new WindowsLayer(func, getLayerZBase(WindowType.PopupModal), true));
            myLayers.Add(new WindowsLayer(func, getLayerZBase(WindowType.Tooltip)));
            myLayers.Add(new WindowsLayer(func, getLayerZBase(WindowType.SystemModal), true, true));
            myLayers.Add(new WindowsLayer(func, getLayerZBase(WindowType.SystemTopModal), true));
            myLayers.Add(new WindowsLayer(func, getLayerZBase(WindowType.SystemTopNoModal)));

            // Re-applies the current display mode each time SerializerEventThree fires.
            staticEventRouter.registerListener((SerializerEventThree evt) =>
            {
                setFullscreen(Screen.fullScreen);
            });

            // Records every KeyCode and marks it released, so the first frame a key is held
            // produces a KeyDown in _tick.
            foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
            {
                myAllKeyCodes.push(k);
                myPressedKeys.setItem((int)k, false);
            }
        }

        /// <summary>
        /// Darkens the object behind an entity's EntityTransform and refreshes its shader;
        /// forcedMode is passed through to setDarken. Entities with no BaseObject are skipped.
        /// </summary>
        public static void setDarkenHSBA(Entity entity, bool forcedMode = false)
        {
            BaseObject obj = entity.get<EntityTransform>(EntityTransform.index).GetBaseObject();
            if (obj == null)
            {
                return;
            }

            obj.setDarken(true, forcedMode);
            obj.updateShader();
        }
       
        /// <summary>
        /// Moves an object under the shared parking place without changing its local position and
        /// records it as parked. If no parking place is registered yet, it only logs and the object
        /// stays where it is.
        /// </summary>
        public static void park(BaseObject baseObject, Vector3 parkPosition = default(Vector3))
        {
            if (ParkingPlace != null)
            {
                ParkingPlace.addChild(baseObject, parkPosition, false);
                myParkers.Add(baseObject);
            }
            else
            {
                GameContext.GetLogger(LogLevel.core)?.Log("ParkingPlace is null, object " + baseObject.name + " is not parked");
            }
        }
        public static bool isParked(BaseObject baseObject)
        {
            return myParkers.Contains(baseObject);
        }

        /// <summary>
        /// Must run before any park call; until then park only logs, and the ancestor walks have no
        /// parking place to stop at.
        /// </summary>
        public static void _system_registerParkingPlace(BaseObject baseObject)
        {
            ParkingPlace = baseObject;
        }

        public static BaseObject getParkingPlace()
        {
            return ParkingPlace;
        }

        public static bool SuppressEvents { get; set; }

        /// <summary>
        /// Hooks all three serializer events to re-fit the visible window to the camera. The
        /// handlers use the containers built by _sys_setup, so that has to run before any of these
        /// events fire.
        /// </summary>
        public void initialize()
        {
            GameContext.eventRouter.registerListener((SerializerEventOne evt) =>
            {
                setupMainVisibleAppWindow();
            });
			
            GameContext.eventRouter.registerListener((SerializerEventTwo evt) =>
            {
                setupMainVisibleAppWindow();
            });
			
            GameContext.eventRouter.registerListener((SerializerEventThree evt) =>
            {
                setupMainVisibleAppWindow();
            });
        }

        public NIContainer MainAppWindow { get { return myMainAppWindow; } }
        public NIContainer MainMinimalAppWindow { get { return myMainMinimalAppWindow; } }
        public NIContainer MainVisibleAppWindow { get { return myMainVisibleAppWindow; } }
        public NIContainer GameScreenWindow { get { return myGameScreenWindow; } }
        public NIContainer CenterPlaceHolder { get { return myCenterPlaceHolder; } }

        /// <summary>
        /// Builds the container tree: main window, then the minimal and visible windows as its
        /// children, then places it in the Main layer. The order matters, because both children are
        /// aligned against the main window's alignment holder.
        /// </summary>
        public void _sys_setup()
        {
            myMainAppWindow = NIContainerClass.build("mainAppWindow", 19.2f, 10.8f);
            myMainAppWindow.drawGizmos(Color.magenta);
            // Parked before its bounds are measured and it is positioned, so the position below is
            // local to the parking place.
            park(myMainAppWindow);//напрямую говнокод - жестко вешается на ParkingPlace

            // Centres the main window on its parent's origin; a 19.2 by 10.8 AABB gives a position
            // of (-9.6, -5.4, 0).
            Bounds initAABB = myMainAppWindow.calculateMaxAABB();
            float initWidth = initAABB.max.x - initAABB.min.x;
            float initHeight = initAABB.max.y - initAABB.min.y;
            myMainAppWindow.TransformDataComponent.SetPositionXYZ(-initWidth / 2, -initHeight / 2, 0);
            myMainAppWindow.TransformDataComponent.ApplyChanges();

            createMainMinimalAppWindow();

            createMainVisibleAppWindow();

            // addWindow also moves focus to the main window, since Main is not the Tooltip type.
            GameContext.windowManager.addWindow(myMainAppWindow, WindowType.Main);
            // Z is then forced to 901 both on the Unity transform layer and in
            // TransformDataComponent, so the two stay in step.
            PositionUtils.setLayer(myMainAppWindow.transform, 901f);
            myMainAppWindow.TransformDataComponent.SetZ(901f);
        }

        /// <summary>
        /// Fixed 14.4 by 10.8 container kept centred in the main window.
        /// </summary>
        private void createMainMinimalAppWindow()
        {
            myMainMinimalAppWindow = NIContainerClass.build("mainMinimalAppWindow", 14.400001f, 10.8f);
            myMainMinimalAppWindow.drawGizmos(Color.magenta);
            myMainAppWindow.addChild(myMainMinimalAppWindow);
            Anchor.AlignCenter(myMainMinimalAppWindow.getAlignmentHolder(), myMainAppWindow.getAlignmentHolder(), 0, 0, Anchor.CENTER);
        }

        /// <summary>
        /// Builds the visible window at 100 pixels per unit, so a 1920 by 1080 screen gives 19.2 by
        /// 10.8. Inside it sits the game screen at full screen width and a fixed 10.8 height, and
        /// inside that a zero-sized centre placeholder.
        /// </summary>
        private void createMainVisibleAppWindow()
        {
            myMainVisibleAppWindow = NIContainerClass.build("mainVisibleAppWindow", Screen.width/100f, Screen.height/100f);
            myMainVisibleAppWindow.drawGizmos(Color.magenta);
            myMainAppWindow.addChild(myMainVisibleAppWindow);
            Anchor.AlignCenter(myMainVisibleAppWindow.getAlignmentHolder(), myMainAppWindow.getAlignmentHolder(), 0, 0, Anchor.CENTER);

            myGameScreenWindow = NIContainerClass.build("gameScreenWindow", Screen.width/100f, 10.8f);
            // The game screen and placeholder have repack turned off, so their sizes stay as set
            // here and in setupMainVisibleAppWindow rather than being recomputed from children.
            myGameScreenWindow.NeedRepack = false;
            myGameScreenWindow.drawGizmos(Color.blue);
            myMainVisibleAppWindow.addChild(myGameScreenWindow);
            Anchor.AlignCenter(myGameScreenWindow.getAlignmentHolder(), myMainVisibleAppWindow.getAlignmentHolder(), 0, 0, Anchor.CENTER);

            myCenterPlaceHolder = NIContainerClass.build("centerPlaceHolder",  0, 0);
            myCenterPlaceHolder.NeedInternalLayout = false;
            myCenterPlaceHolder.NeedRepack = false;
            myGameScreenWindow.addChild(myCenterPlaceHolder);
            Anchor.AlignCenter(myCenterPlaceHolder.getAlignmentHolder(), myGameScreenWindow.getAlignmentHolder(), 0, 0, Anchor.CENTER);

            // The CenterLayout keeps the placeholder centred in the game screen when the game
            // screen changes size.
            myGameScreenWindow.addLayout(new CenterLayout(myCenterPlaceHolder, myGameScreenWindow, Anchor.CENTER, 0, 0));

            myMainVisibleAppWindow.addCollider();

            myMainVisibleAppWindow.applyModifications();
        }
		
        /// <summary>
        /// Re-fits the visible window to the camera. ViewportToWorldPoint(1,1) is the top-right
        /// corner measured from the origin, so a corner at (9.6, 5.4) gives a 19.2 by 10.8 window.
        /// The game screen takes that width with the fixed 10.8 height, and the level minimum scale
        /// is then recomputed.
        /// </summary>
        private void setupMainVisibleAppWindow()
        {
            Vector2 viewPoint = new Vector2(1, 1);
            Vector2 worldPoint = GameContext.MainCamera.ViewportToWorldPoint(viewPoint);
            myMainVisibleAppWindow.setWindowWidth(worldPoint.x * 2);
            myMainVisibleAppWindow.setWindowHeight(worldPoint.y * 2);
            // Realigned after each resize, because the size change alone does not re-centre the
            // children.
            Anchor.AlignCenter(myMainVisibleAppWindow.getAlignmentHolder(), myMainAppWindow.getAlignmentHolder(), 0, 0, Anchor.CENTER);
            myMainVisibleAppWindow.applyModifications();
            myGameScreenWindow.setWindowWidth(worldPoint.x * 2);
            myGameScreenWindow.setWindowHeight(10.8f);
            Anchor.AlignCenter(myGameScreenWindow.getAlignmentHolder(), myMainVisibleAppWindow.getAlignmentHolder(), 0, 0, Anchor.CENTER);
            Anchor.AlignCenter(myCenterPlaceHolder.getAlignmentHolder(), myGameScreenWindow.getAlignmentHolder(), 0, 0, Anchor.CENTER);

            setMinScale();
        }
		
        /// <summary>
        /// Picks the larger of the width and height ratios between the visible window and the level
        /// bounds. Example: window 19.2 by 10.8, level 40 by 20 gives 0.48 and 0.54, so the minimum
        /// is 0.54 and the scaled level covers the window on both axes. A current scale below this
        /// is raised to it.
        /// </summary>
        public static void setMinScale()
        {
            LevelObject levelObject = LevelObject.getLevelObject();
            if (levelObject != null)
            {
                NIContainer mainVisibleAppWindow = GameContext.windowManager.MainVisibleAppWindow;
                float levelWidth = LevelObject.MaxLevelX - LevelObject.MinLevelX;
                float levelHeight = LevelObject.MaxLevelY - LevelObject.MinLevelY;
                float levelAspect = mainVisibleAppWindow.getWindowWidth() / levelWidth;
                float yLevelAspect = mainVisibleAppWindow.getWindowHeight() / levelHeight;
                float minScale = yLevelAspect;
                if(levelAspect > yLevelAspect)
                {
                    minScale = levelAspect;
                }
                levelObject.MinScale = minScale;

                float currentScale = levelObject.TransformDataComponent.GetScaleX();
                if (levelObject.MinScale > currentScale)
                {
                    levelObject.setScale(levelObject.MinScale);
                }
            }
        }
		
        /// <summary>
        /// Adds a bare object as a window, by default in the SystemTopModal layer; as with any
        /// non-tooltip window, addWindow moves focus to it.
        /// </summary>
        public BaseObject createFogScreen(WindowType windowType = WindowType.SystemTopModal)
        {
            BaseObject it = BaseObjectClass.build("fogScreen", true);
            addWindow(it, windowType);
            return it;
        }

        public BaseCollider getRegisteredCollider(Collider collider)
        {
            return myColliders[collider];
        }

        public HashMap<Collider, BaseCollider> getRegisteredColliders()
        {
            return myColliders;
        }

        public void registerCollider(Collider collider, BaseCollider baseObject)
        {
            myColliders.Put(collider, baseObject);
        }

        public void unRegisterCollider(Collider collider)
        {
            myColliders.Remove(collider);
        }

        /// <summary>
        /// Called after a window is gone. It first restores updating in the lower layers, then
        /// finds the highest layer that has a window and announces that window if it differs from
        /// the last announced one.
        /// </summary>
        public void afterRemoveWindow()
        {
            resetUpdatingWindowsAfterSystemRemoved();
            //пробежиться по слоям и найти top
            for (int i = myLayers.Count - 1; i >= 0; i--)
            {
                BaseObject top = myLayers[i].getWindowOnTop();
                // Same top window as before, so nothing is announced again.
                if (top != null && top == myOnTopWindow)
                {
                    return;
                }
                if (top != null && top != myOnTopWindow)
                {
                    myOnTopWindow = top;
                    myOnTopWindow.onWindowOnTopEvent();
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the top window of the highest-indexed layer that has one, or null when every
        /// layer is empty.
        /// </summary>
        public BaseObject getWindowOnTop()
        {
            //пробежиться по слоям и найти top
            for (int i = myLayers.Count - 1; i >= 0; i--)
            {
                BaseObject top = myLayers[i].getWindowOnTop();
                if (top != null)
                {
                    return top;
                }
            }

            return null;
        }

        public float getLayerZBase(WindowType windowType)
        {
            // Indexes LayerZBase by the enum's integer value, so a type outside the eight entries
            // throws.
            return LayerZBase[(int)windowType];
        }

        /// <summary>
        /// Dictionary.Add throws if the same path is registered twice.
        /// </summary>
        public void registerWindowFabric(Str windowPath, IBaseObjectFabric windowFabric)
        {
            myWindowFactories.Add(windowPath, windowFabric);
        }

        /// <summary>
        /// Sets the window type on UI windows, places the window in its layer, fires
        /// WindowAddedEvent and gives it focus. Tooltips are added without taking focus, so showing
        /// one does not redirect shortcuts.
        /// </summary>
        public void addWindow(BaseObject window, WindowType windowType = WindowType.Form)
        {
            UIWindowBaseObject window1 = window as UIWindowBaseObject;
            if (window1 != null)
            {
                window1.setWindowType(windowType);
            }
            myLayers[(int)windowType].addWindow(window);

            staticEventRouter.fireEvent(new WindowAddedEvent(window));

            if (windowType != WindowType.Tooltip)
            {
                setFocus(window);
            }
        }

        /// <summary>
        /// Releases the previous focus through _sys_removeWindow, then stores the new window. A
        /// null window falls back to the main visible window, so shortcut dispatch always has a
        /// chain to start from once setup has run.
        /// </summary>
        public void setFocus(BaseObject window)
        {
            if (myFocusBaseObject != null)
            {
                _sys_removeWindow(myFocusBaseObject);
            }

            myFocusBaseObject = window;
            if (myFocusBaseObject == null)
            {
                myFocusBaseObject = myMainVisibleAppWindow;
            }
        }

        /// <summary>
        /// Only focus bookkeeping: removing the focused window hands focus back to the main visible
        /// window. The layers reach it through InternalFunctions.
        /// </summary>
        private void _sys_removeWindow(BaseObject window)
        {
            if (window == myFocusBaseObject)
            {
                myFocusBaseObject = myMainVisibleAppWindow;
            }
        }

        /// <summary>
        /// Asks every layer, topmost first, to remove the window, so the caller does not need to
        /// know its type.
        /// </summary>
        public void removeWindow(BaseObject window)
        {
            for (int i = myLayers.Count - 1; i >= 0; i--)
            {
                myLayers[i].removeWindow(window);
            }
        }

        /// <summary>
        /// Returns the first element of the oldChildren array, or null when the array is missing or
        /// empty.
        /// </summary>
        private JsonSerializer getFirstChildren(JsonSerializer serializer)
        {
            JsonSerializer.Array oldChilds = serializer.getJsonSerializerArray("oldChildren");
            if (oldChilds != null && oldChilds.size() > 0)
            {
                return oldChilds.getItem(0);
            }
            return null;
        }

        /// <summary>
        /// Uses a registered factory when one exists for the file and casts its product to
        /// UIWindowBaseObject; otherwise it creates an instance of the given type. Either way the
        /// object is not added to any layer.
        /// </summary>
        public UIWindowBaseObject addWindowAsComponent(Str windowFile, Type type)
        {
            IBaseObjectFabric objectFabric;
            myWindowFactories.TryGetValue(windowFile, out objectFabric);
            if (objectFabric != null)
                return (UIWindowBaseObject)objectFabric.createInstance();
            else
            {
                return BaseObject.startObjectCreation<UIWindowBaseObject>(type);
            }
        }

        /// <summary>
        /// Loads a control from a text file. The first oldChildren element names the class under
        /// "class", which is resolved with Type.GetType and then filled by unSerialize before
        /// onObjectCreated runs. The file must hold a non-empty oldChildren array, because window1
        /// is used without a null check.
        /// </summary>
        public TWindowControl loadWindowControl<TWindowControl>(string path) where TWindowControl : BaseObject
        {
            JsonSerializer serializer = JsonSerializer.createFromCommonTextFile(Str.create(path), true);
            JsonSerializer window1 = getFirstChildren(serializer);
            TWindowControl window = BaseObject.startObjectCreation<TWindowControl>(Type.GetType(window1.getString("class", "")));
            window.unSerialize(window1);
            window.onObjectCreated();

            return window;
        }

        /// <summary>
        /// Creates a window object without adding it to a layer. The name defaults to the type's
        /// full name, and slashes become underscores, so "popups/shop" becomes "popups_shop".
        /// </summary>
        public TWindow createAsControl<TWindow>(string name = null) where TWindow : UIWindowBaseObject
        {
            if (string.IsNullOrEmpty(name))
            {
                name = typeof(TWindow).FullName;
            }
            string newName = name.Replace('/', '_');
            TWindow it = BaseObject.startObjectCreation<TWindow>(null);
            it.name = newName;
            return it;
        }

        /// <summary>
        /// Creates the window under its type's full name and adds it to the given layer, which also
        /// gives it focus unless it is a tooltip.
        /// </summary>
        public TWindow createWindow<TWindow>(WindowType windowType = WindowType.Form) where TWindow : UIWindowBaseObject
        {
            TWindow it = createAsControl<TWindow>(typeof(TWindow).FullName);
            addWindow(it, windowType);
            return it;
        }
		
		public void setFullscreen(bool isFullscreen)
        {
            GameContext.screenManager.ApplyDisplayMode(isFullscreen, false);
        }

        /// <summary>
        /// Stops updating in the layers from the SystemModal index down to 0, which leaves the two
        /// top system layers running.
        /// </summary>
        private void stopUpdatingWindows()
        {
            for (int i = (int)WindowType.SystemModal; i >= 0; i--)
            {
                myLayers[i].stopUpdatingWindows();
            }
        }

        /// <summary>
        /// Restarts updating only from the Tooltip index down, so the SystemModal layer is handled
        /// by resetUpdatingWindowsAfterSystemRemoved instead.
        /// </summary>
        private void startUpdatingWindows()
        {
            for (int i = (int)WindowType.Tooltip; i >= 0; i--)
            {
                myLayers[i].startUpdatingWindows();
            }
        }

        /// <summary>
        /// When the SystemModal layer's reset returns true, only the display mode is re-applied;
        /// otherwise the lower layers resume updating.
        /// </summary>
        private void resetUpdatingWindowsAfterSystemRemoved()
        {
            if (myLayers[(int)WindowType.SystemModal].resetUpdatingWindowsAfterSystemRemoved())
            {
                setFullscreen(Screen.fullScreen);
            }
            else
            {
                startUpdatingWindows();
            }
        }

        /// <summary>
        /// Captures a blurred screenshot and returns it as a textured plane that fades in. A fog
        /// window in the SystemTopModal layer is added while the fade runs. When the fade
        /// completes, the lower layers stop updating, the given window is re-activated and the fog
        /// is destroyed.
        /// </summary>
        private BaseObject createBlurScreen(BaseObject window = null)
        {
            BaseObject fogScreen = createFogScreen(WindowType.SystemTopModal);
            fogScreen.name = "fog: blurScreen";
            
            int width = Screen.width;
            int height = Screen.height;

            Camera camera = GameContext.MainCamera;
            // Blur is enabled on the main camera only for this capture; it is disabled again once
            // the texture is on the material.
            RapidBlurEffect rapidBlurEffect = PositionUtils.addComponent<RapidBlurEffect>(camera.gameObject);
            rapidBlurEffect.DownSampleNum = 3;
            rapidBlurEffect.BlurSpreadSize = 0;
            rapidBlurEffect.BlurIterations = 4;
            rapidBlurEffect.enabled = true;

            RenderTexture renderTexture = new RenderTexture(width, height, 24)
            {
                name = "createBlurScreen_rt"
            };
            camera.targetTexture = renderTexture;
            
            Texture2D texture2D = new Texture2D(width, height, TextureFormat.RGB24, false);
            renderTexture.name = "createBlurScreen_screenShot";

            // The camera renders into the render texture, ReadPixels copies from the active render
            // texture, and both targets are then reset so the camera draws to the screen again.
            camera.Render();
            RenderTexture.active = renderTexture;
            texture2D.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            camera.targetTexture = null;
            RenderTexture.active = null;
            BaseObject.staticDestroy(renderTexture, 0);

            // после ложу скриншот на объект и добавляю этот объект ко всему окну
            byte[] bytes = texture2D.EncodeToPNG();
            Texture2D texture = new Texture2D(width, height, TextureFormat.RGB24, false)
            {
                name = "createBlurScreen"
            };
            texture.LoadImage(bytes);
            
            BaseObject.staticDestroy(texture2D, 0);

            BaseObject texturePreviewObject = BaseObjectClass.build("texturePreviewObject", true);
            // The plane size is the world position of the screen's top-right pixel.
            Vector3 vector = camera.ScreenToWorldPoint(new Vector3(width, height));
            MeshUtils.createPlaneMesh(texturePreviewObject, vector.x, vector.y);
            MeshRenderer renderer = texturePreviewObject._sys_getViewObject().GetComponent<MeshRenderer>();
            //когда текущий GL был дроп никакой ресурс не зачистится и материал останется - но была ошибка, поэтому пришел да-то этот код
            if (renderer.sharedMaterial != null)
            {
                MaterialUtils.freeMaterial(renderer.sharedMaterial);
            }
            renderer.sharedMaterial = MaterialUtils.allocMaterial("FogShaderMaterial", MaterialUtils.shaderHSBA);            
            renderer.sharedMaterial.SetTexture(MaterialUtils._MainTex, texture);
            rapidBlurEffect.enabled = false;
            // The alpha adjust starts at 0, so the plane is invisible until the tween raises it.
            renderer.sharedMaterial.SetVector(MaterialUtils._HSLAAdjust, new Vector4(0, 0, 0, 0));
            renderer.sharedMaterial.SetInt(MaterialUtils._StencilMask, 0);
            renderer.sharedMaterial.SetFloat(MaterialUtils._StencilComp, 8);
            // Fades the alpha adjust from 0 to 1 over 0.5 seconds with exponential ease-out.
            ITween tween = new Tween(0.5f, 0, 1, EaseExponential.easeOut, delegate(float value)
            {
                float prop = value;
                renderer.sharedMaterial.SetVector(MaterialUtils._HSLAAdjust, new Vector4(0, 0, 0, prop));
            });
            tween.setTweenCompletedDelegate(delegate
            {
                stopUpdatingWindows();
                if (window != null)
                {
                    window.setActive(true);
                }
                fogScreen.destroy();//это затычка над невозможностью зачистить объект если его закрывают не в нужный момент (дублирование handler и видить ящик нет смысла)
            });

            // The tween is stored on the preview object's tween component under a fixed name as
            // well as being started in the engine.
            EntityUtils.addTweenToTweenComponent(texturePreviewObject.getEntity(), Str.create("showBluerScreenTween"), tween);
            TweenEngine.addTween(tween);

            //при удалении объекта нужно чтистить использованный ресурс
            texturePreviewObject.addDestroyHandler(new HookHandler(delegate
            {
                MaterialUtils.freeMaterial(renderer.sharedMaterial);
                BaseObject.staticDestroy(texture, 0);
            }));
            texturePreviewObject.name = "createBlurScreen";

            return texturePreviewObject;
        }

        /// <summary>
        /// Opens a window over a blurred copy of the screen. The window is hidden while the
        /// screenshot is taken, its opening animation plays, and only when that animation ends is
        /// the blur plane made its child, just behind it. A destroy handler removes the blur even
        /// if the window closes before that point.
        /// </summary>
        public void openWithBlur<TWindow>(TWindow windowToOpen, ActionHandler completed = null, TweenFabricDelegate tweenCreator = null) where TWindow : BaseObject
        {
            // Hidden first so the screenshot taken in createBlurScreen does not include the window
            // itself.
            windowToOpen.setActive(false);

            BaseObject blurScreen = createBlurScreen(windowToOpen);

            //вначале уничтожаю старый screenBlurObject
            BaseObject oldScreen = windowToOpen.getChildByName(blurScreen.name);
            if (oldScreen != null)
            {
                oldScreen.destroy();
            }

            // One unit deeper than the window, so the blur sits behind it.
            float posZ = windowToOpen.transform.localPosition.z + 1;
            blurScreen.transform.position = new Vector3(0, 0, posZ);
            blurScreen.TransformDataComponent.SetPositionXYZ(0, 0, posZ);
            //добавляем screenBlurObject к зачищаемому окну, после полного открытия окна добавление самого screenBlurObject происходит в методе showTween.TweenCompleted
            windowToOpen.setActive(true);
            // With a caller-supplied tween, the blur is attached when that tween completes; if the
            // factory returns null, it is attached at once and completed is called immediately.
            if (tweenCreator != null)
            {
                ITween tween = tweenCreator(windowToOpen);
                if (tween != null)
                {
                    windowToOpen.addDestroyHandler(new HookHandler(delegate
                    {
                        tween.destroy(false);
                    }));
                    tween.setTweenCompletedDelegate(delegate
                    {
                        windowToOpen.addChild(blurScreen, blurScreen.TransformDataComponent.GetPosition());
                        if (completed != null)
                        {
                            completed();
                        }
                    });
                    TweenEngine.addTween(tween);
                }
                else
                {
                    windowToOpen.addChild(blurScreen, blurScreen.TransformDataComponent.GetPosition());
                    if (completed != null)
                    {
                        completed();
                    }
                }
            }
            else
            {
                // Default opening animation, used when no tween factory is given.
                ITween showTween;
                ITween positionTween = null;
                if (TweenEffects.useAlphaTweenForShowWindows)
                {
                    showTween = TweenEffects.windowAlphaShowTween(windowToOpen, false, 0.75f);
                }
                else
                {
                    PositionUtils.setPositionY(windowToOpen.transform, -0.3f);
                    windowToOpen.TransformDataComponent.SetY(-0.3f);
                    // The window starts 0.3 below its final place and scales 0.6 to 1.06 over 0.5
                    // seconds, then 1.06 back to 1 over 0.1 seconds, giving a small overshoot. At
                    // the same time its Y rises from -0.3 to 0 over 0.5 seconds.
                    ITween callbackTween = new Tween(0.5f, 0.6f, 1.06f, EaseExponential.easeOut, delegate(float value)
                    {
                        float prop = value;
                        windowToOpen.transform.localScale = new Vector3(prop, prop, 1);
                        windowToOpen.TransformDataComponent.SetScale(prop, prop);
                    });
                    ITween innerCallbackTween = new Tween(0.1f, 1.06f, 1, EaseLinear.easeNone, delegate(float value)
                    {
                        float prop = value;
                        windowToOpen.transform.localScale = new Vector3(prop, prop, 1);
                        windowToOpen.TransformDataComponent.SetScale(prop, prop);
                    });
                    showTween = new TweenChain(new ITween[]
                    {
                    callbackTween,
                    innerCallbackTween
                    }, false);
                    positionTween = new Tween(0.5f, -0.3f, 0, null, delegate(float value)
                    {
                        windowToOpen.transform.localPosition = new Vector3(0, value, windowToOpen.transform.localPosition.z);
                        windowToOpen.TransformDataComponent.SetPositionXY(0, value);
                    });
                }
                // The blur is attached at the negated local position of the window, so it lands on
                // the parent's origin instead of following the window's offset, and at the depth
                // computed above.
                showTween.setTweenCompletedDelegate(delegate
                {
                    if (blurScreen != null)
                    {
                        Vector3 vector = -windowToOpen.transform.localPosition;
                        vector.z = posZ;
                        windowToOpen.addChild(blurScreen, vector, true);
                    }
                    if (completed != null)
                    {
                        completed();
                    }
                });
                // Closing during the animation finalises and destroys both tweens, so they stop
                // updating a window that no longer exists.
                windowToOpen.addDestroyHandler(new HookHandler(delegate
                {
                    if (showTween != null)
                    {
                        showTween.finalise(false);
                        showTween.destroy(false);
                    }
                    if (positionTween != null)
                    {
                        positionTween.finalise(false);
                        positionTween.destroy(false);
                    }
                }));
                TweenEngine.addTween(showTween);
                if (positionTween != null)
                {
                    TweenEngine.addTween(positionTween);
                }
            }

            // Registered on every path, so the blur is removed however and whenever the window
            // closes.
            windowToOpen.addDestroyHandler(new HookHandler(delegate
            {
                if (blurScreen != null)
                {
                    blurScreen.destroy();//что бы удалить блюр после закрытия окна - только так startActionId и зачистится (если закрытие окна происходит во время showAnimation-а, то выполнения вышенаписанного кода не происходит)
                }
            }));
        }

        /// <summary>
        /// Same as openWindow with the fog flag set; any tween factory is then ignored, because the
        /// fog branch takes priority.
        /// </summary>
        public TWindow openWindowWithFog<TWindow>(Str windowFile,
                WindowType windowType = WindowType.Form,
                TweenFabricDelegate tweenCreator = null) where TWindow : UIWindowBaseObject
        {
            return openWindow<TWindow>(windowFile, windowType, tweenCreator, true);
        }

        /// <summary>
        /// Creates the window from a registered factory or by type and adds it to the layer. The
        /// file is then loaded, except when the factory reports that no loading is needed.
        /// </summary>
        public TWindow openWindow<TWindow>(Str windowFile,
                WindowType windowType = WindowType.Form,
                TweenFabricDelegate tweenCreator = null,
                bool withFog = false) where TWindow : UIWindowBaseObject
        {

            TWindow popupWindow;

            IBaseObjectFabric objectFabric;
            myWindowFactories.TryGetValue(windowFile, out objectFabric);
            if (objectFabric != null)
            {
                popupWindow = (TWindow)objectFabric.createInstance();
                // On the factory path the window is added to its layer before loadFromFile, while
                // on the type path createWindow adds it first too; in both cases loading happens
                // after insertion.
                addWindow(popupWindow, windowType);
                if (objectFabric.needLoadFromFile())
                {
                    popupWindow.loadFromFile(windowFile);
                }
            }
            else
            {
                popupWindow = createWindow<TWindow>(windowType);
                popupWindow.loadFromFile(windowFile);
            }

            // Slashes in the file path become underscores in the name, so "ui/shop" becomes
            // "ui_shop".
            Str popupName = windowFile.replace("/", "_");
            popupWindow.name = popupName.String;

            // Fog dims the screen with a pooled hide screen that is disabled again when the window
            // is destroyed; otherwise an optional tween from the factory is started and destroyed
            // along with the window.
            if (withFog)
            {
                createHideScreen(popupWindow);
                popupWindow.addDestroyHandler(new HookHandler(delegate
                {
                    disableHideScreen(popupWindow);
                }));
            }
            else if (tweenCreator != null)
            {
                ITween tween = tweenCreator(popupWindow);
                if (tween != null)
                {
                    popupWindow.addDestroyHandler(new HookHandler(delegate
                    {
                        tween.destroy(false);
                    }));
                    TweenEngine.addTween(tween);
                }
            }

            return popupWindow;
        }

		#region events
		/// <summary>
		/// Walks the layers topmost first. A layer can deny access, which returns false, or signal
		/// that the search ends there, which returns true; if no layer decides, the window counts
		/// as accessible.
		/// </summary>
		public bool isWindowAccessibleForEvents(BaseObject obj)
		{
            for (int i = myLayers.Count - 1; i >= 0; i--)
            {
                bool breakNow;
                if (!myLayers[i].isWindowAccessibleForEvents(obj, out breakNow))
                {
                    return false;
                }
                if (breakNow)
                {
                    return true;
                }
            }
            return true;
		}
		#endregion

		/// <summary>
		/// Clears each layer, topmost first.
		/// </summary>
		public void removeAllWindows()
        {
            for (int i = myLayers.Count - 1; i >= 0; i--)
            {
                myLayers[i].removeAllWindows();
            }
        }
		
		public void removeWindowsByName(string name)
        {
            for (int i = myLayers.Count - 1; i >= 0; i--)
            {
                myLayers[i].removeWindowsByName(name);
            }
        }
		
		#region colliders

        /// <summary>
        /// Reports whether the collider was hit by this frame's mouse ray. While colliders are
        /// suppressed, or for a null collider, it returns false with an empty hit.
        /// </summary>
        public bool hasCollision(Collider collider, out RaycastHit hit)
        {
            if (suppressColliders)
            {
                hit = EMPTY_HIT;
                return false;
            }
            if (collider == null)
            {
                hit = EMPTY_HIT;
                return false;
            }
            return myHoveredColliders.TryGetValue(collider, out hit);
        }

        /// <summary>
        /// Nearest unmasked hit from the latest _tick, or an empty hit when nothing was hovered.
        /// </summary>
        public RaycastHit getTopCollision()
        {
            return myTopRaycastHit;
        }

        /// <summary>
        /// Returns the stored hit, or a default hit when the collider was not under the ray this
        /// frame.
        /// </summary>
        public RaycastHit getCollision(Collider collider)
        {
            RaycastHit hit;
            myHoveredColliders.TryGetValue(collider, out hit);
            return hit;
        }

        public void addColliderToIgnoreList(Collider collider)
        {
            myIgnoredColliders.Add(collider);
        }

        public void removeColliderFromIgnoreList(Collider collider)
        {
            myIgnoredColliders.Remove(collider);
        }

        public bool isColliderInIgnoreList(Collider collider)
        {
            return myIgnoredColliders.Contains(collider);
        }

        /// <summary>
        /// Counts all raw hits, including ignored and unregistered colliders.
        /// </summary>
        public bool isRaycastHitsEmpty() { return myRaycastHitsCount == 0; }
        public bool isHoveredCollidersEmpty() { return myHoveredColliders.Count == 0; }
		
		#endregion
		
		#region mouse
		
		public bool isMouseLockedByUI()
		{
            return myMouseLockedByUI;
        }
		
        public bool isLBPressed() { return myLBPressed; }
        public bool isRBPressed() { return myRBPressed; }
        public bool isAnyPressed() { return isLBPressed() || isRBPressed(); }
        public bool isLBClicked() { return myLBClicked; }
        public bool isRBClicked() { return myRBClicked; }
        public bool isAnyClicked() { return isLBClicked() || isRBClicked(); }
        public float getScrollWheelInput() { return myScrollWheelInput; }
        public bool SuppressColliders { get => suppressColliders; set => suppressColliders = value; }

		/// <summary>
		/// True for the hovered object and for each of its ancestors up to the parking place, since
		/// the stack holds the whole chain.
		/// </summary>
		public bool isHovered(BaseObject baseObject)
		{
			if (baseObject == null)
			{
				return false;
			}

			return myHoveredStack.isContain(baseObject);
		}
		
		/// <summary>
		/// True for any object accepted from this frame's raycast, even one hidden by a mask or
		/// lying behind the hovered object.
		/// </summary>
		public bool isObjectInRaycast(BaseObject baseObject)
		{
			if (baseObject == null)
			{
				return false;
			}

			return myRaycastObjects.isContain(baseObject);
		}

		public BaseObject DraggedObject { get { return myDraggedObject; } }
		public BaseObject HoveredObject { get { return myHoveredObject; } }

		public static Vector3 getMousePoint()
		{
			return Input.mousePosition;
		}
		
		#endregion
		
		#region MouseEventDispatching
		
		/// <summary>
		/// Forgets the left-pressed object and, if a drag was running, sends the drag-stop event up
		/// the dragged object's ancestor chain before clearing it.
		/// </summary>
		private void clearLeftButton()
		{
			myLeftMouseObject = null;
			if (myDraggedObject != null)
			{
				loadAncestorsStack(myDraggedObject, myTempStack);
				dispatch(myTempStack, ddStopEvent(), true);
				myDraggedObject = null;
			}
		}

		/// <summary>
		/// Fills the list with the object first and then each parent in turn, stopping before the
		/// parking place; a null object leaves the list empty.
		/// </summary>
		private static void loadAncestorsStack(BaseObject current, ItemList<BaseObject> ancestors)
		{
			ancestors.clear();
            loadAncestorsStackNoClear(current, ancestors);
		}

        private static void loadAncestorsStackNoClear(BaseObject current, ItemList<BaseObject> ancestors)
        {
            while (current != null && current != ParkingPlace)
            {
                ancestors.push(current);
                current = current.Parent;
            }
        }

        private static void loadDeepChildrenStack(BaseObject current, ItemList<BaseObject> children)
        {
            children.clear();
            loadDeepChildrenStackNoClear(current, children);
        }

        /// <summary>
        /// Appends all descendants depth-first, each child directly followed by its own subtree.
        /// </summary>
        private static void loadDeepChildrenStackNoClear(BaseObject current, ItemList<BaseObject> children)
        {
            IIndexedCollection<BaseObject> gridSons = current.getChildren();
            for (int i = 0; i < gridSons.GetCount(); i++)
            {
                BaseObject child = gridSons.GetItem(i);
                children.push(child);
                loadDeepChildrenStackNoClear(child, children);
            }
        }

        /// <summary>
        /// Collects the event masks along the ancestor chain and checks them from the outermost
        /// inward. The object counts as hidden as soon as one mask's collider is not hit by this
        /// frame's ray. Because this uses hasCollision, suppressing colliders makes every masked
        /// object count as hidden.
        /// </summary>
        private static bool isObjectUnderMask(BaseObject current, ItemList<BaseObject> masks)
        {
            masks.clear();
            while (current != null && current != ParkingPlace)
            {
                BaseObject mask = current.EventMask;
                if (mask != null)
                {
                    masks.push(mask);
                }
                current = current.Parent;
            }

            for (int i = masks.size() - 1; i >= 0; i--)
            {
                BaseObject mask = masks.get(i);
                RaycastHit hit;
                if (!GameContext.windowManager.hasCollision(mask.getCollider().getPhysicCollider(), out hit))
                {
                    return true;
                }
            }

            return false;
        }
		
		/// <summary>
		/// Moves the drag to a new object: the current left press and drag are ended first, then
		/// the drag starts at once on the new object, with the drag origin reset to the current
		/// mouse position.
		/// </summary>
		public void changeDraggedObject(BaseObject firstSelected)
		{
            myTempStack.clear();

			clearLeftButton();


			myLeftMouseObject = firstSelected;
                    
			loadAncestorsStack(myLeftMouseObject, myTempStack);
			dispatch(myTempStack, ddStartEvent(), true);
			myDraggedObject = myLeftMouseObject;
			myDragMousesPosition = GameContext.MainCamera.ScreenToWorldPoint(getMousePoint());
		}

		#endregion

		#region public static methods

		/// <summary>
		/// Casts along +Z from the given point into the shared hit buffer, optionally sorting it
		/// nearest first, and returns the hit count. This overwrites the hits that _tick stored for
		/// the frame.
		/// </summary>
		public static int raycast(float x, float y, float z, bool sort, int layerMask = Physics.DefaultRaycastLayers)
		{
			rayBegin.x = x;
			rayBegin.y = y;
			rayBegin.z = z;
            int size = Physics.RaycastNonAlloc(rayBegin, RAYCAST_DIRECTION, myRaycastHits, Mathf.Infinity, layerMask);
            
            if (sort)
            {
                QuickSorter.Sort(myRaycastHits, 0, size, raycastComparer); 
            }

            return size;
		}

		public static RaycastHit[] getRaycastHits()
		{
			return myRaycastHits;
		}

        #endregion

        /// <summary>
        /// Only queues the shortcut; it is dispatched at the end of the next _tick that runs in
        /// full.
        /// </summary>
        public void _sys_dispatchShortcutEvent(Str shortcut)
        {
            myShortcutJobs.push(shortcut);
        }

        /// <summary>
        /// Clears darkening on an entity's object and refreshes its shader; a missing transform
        /// component or object is skipped.
        /// </summary>
        public static void removeDarken(Entity entity)
        {
            EntityTransform render = entity.get<EntityTransform>(EntityTransform.index);
            if (render == null || render.GetBaseObject() == null)
            {
                return;
            }

            render.GetBaseObject().setDarken(false);
            render.GetBaseObject().updateShader();
        }

        /// <summary>
        /// Does nothing when the request matches the current mode. Otherwise it switches every
        /// renderer, stores the mode and fires DarkenEvent.
        /// </summary>
        public static void setDarkenAllObject(bool isDarken)
        {
            if (isDarkenMode && isDarken)
            {
                return;
            }
            if (!isDarkenMode && !isDarken)
            {
                return;
            }
            if (isDarken)
            {
                RendererHolder.darkenForAll();
            }
            else
            {
                RendererHolder.unDarkenForAll();
            }
            isDarkenMode = isDarken;
            GameContext.eventRouter.fireEvent(new DarkenEvent(isDarken));
        }
		
        /// <summary>
        /// Per-frame input pump, in this order: raycast and hover, wheel, left and right press and
        /// release with clicks, drag, global click events, key edges, then shortcuts. When the
        /// pointer is over EventSystem UI it returns early, so the previous button states, key
        /// states and queued shortcuts all carry over to the next frame.
        /// </summary>
        public void _tick()
        {
            myScrollWheelInput = Input.GetAxis(str_MouseScrollWheel);
            bool lbPressed = Input.GetMouseButton(0);
            bool rbPressed = Input.GetMouseButton(1);
			
            // Mouse input over EventSystem UI is left to that UI; a button pressed there marks the
            // mouse as locked by UI.
            EventSystem ui = EventSystem.current;
            if (ui != null && ui.IsPointerOverGameObject())
            {
                if (lbPressed || rbPressed)
                {
                    myMouseLockedByUI = true;
                }
                return;
            }
            else
            {
                if (myMouseLockedByUI && !lbPressed && !rbPressed)
                {
                    myMouseLockedByUI = false;
                }
            }

            // Releasing either button ends collider suppression.
            if (myLBPressed && !lbPressed || myRBPressed && !rbPressed)
            {
                SuppressColliders = false;
            }

            myHoveredColliders.Clear();

            Ray ray = GameContext.MainCamera.ScreenPointToRay(getMousePoint());

            // Unlike the static raycast helper, this casts the camera ray through the mouse
            // position.
            myRaycastHitsCount = Physics.RaycastNonAlloc(ray, myRaycastHits, Mathf.Infinity);

            myRaycastObjects.clear();
            if (myRaycastHitsCount > 0)
            {
                QuickSorter.Sort(myRaycastHits, 0, myRaycastHitsCount, raycastComparer);
                for (int i = 0; i < myRaycastHitsCount; i++)
                {
                    RaycastHit ray0 = myRaycastHits[i];
                    // Ignored colliders are dropped; the rest must map to a BaseCollider that has
                    // a listener object.
                    if (!myIgnoredColliders.Contains(ray0.collider))
                    {
                        BaseCollider baseCollider = myColliders[ray0.collider];
                        BaseObject baseObject = null;
                        if (baseCollider != null)
                        {
                            baseObject = baseCollider.getListener();
                        }

                        if (baseObject != null)
                        {
                            // In editor mode, objects set to use alpha with their collider only
                            // count when the pixel under the ray passes testAlphaForHit.
                            if (!GameContext.EditorMode || (baseObject.rendererHolder == null || !baseObject.rendererHolder.useAlphaWithCollider || baseObject.testAlphaForHit(ray0)))
                            {
                                myHoveredColliders.Add(ray0.collider, ray0);
                                // The hit is stored at the index the object is about to take,
                                // which keeps the two lists aligned.
                                myRaycastObjectHits[myRaycastObjects.size()] = ray0;
                                myRaycastObjects.push(baseObject);
                            }
                        }
                    }
                }

                //не знаю почему этого не было, возможно так и задумано, но раз коллайдер относится к объекту под маской, выводить поинт наведения неправильно
                if (myRaycastHitsCount > 0)
                {
                    // This loop walks myRaycastObjects together with the hit that produced each
                    // object; the first hit not under a mask becomes the top hit and the loop
                    // stops there.
                    for (int i = 0; i < myRaycastObjects.size(); i++)
                    {
                        // Masked hits found before the first unmasked one are also taken out of
                        // the hovered colliders, so hasCollision reports them as not hit.
                        RaycastHit hit = myRaycastObjectHits[i];
                        if (!isObjectUnderMask(myRaycastObjects.get(i), myTempStack))
                        {
                            myTopRaycastHit = hit;
                            myTopBaseObject = myRaycastObjects.get(i);
                            break;
                        }
                        else
                        {
                            myHoveredColliders.Remove(hit.collider);
                        }
                    }
                }
            }

            // The hovered stack is rebuilt from scratch each full tick.
            myHoveredStack.clear();
            // Nothing hovered: the previous hover target gets a leave event, and any button
            // released off every object ends its press without a click.
            if (myHoveredColliders.Count == 0)
            {
                myTopRaycastHit = new RaycastHit();
                myTopBaseObject = null;
                //mouse figure release
                if (myHoveredObject != null)
                {
                    loadAncestorsStack(myHoveredObject, myTempStack);
                    dispatch(myTempStack, hoverLeaveEvent(), true);
                    myHoveredObject = null;
                }
                //левая или правая куда-то отпустившие
                if (myLBPressed && !lbPressed)
                {
                    clearLeftButton();
                }
                if (myRBPressed && !rbPressed)
                {
                    myRightMouseObject = null;
                }
            }
            else
            {
                // The stack runs from the nearest unmasked object up through its ancestors.
                loadAncestorsStack(myTopBaseObject, myHoveredStack);
                // On a hover change the old chain gets leave first and the new chain gets enter
                // second.
                if (myTopBaseObject != myHoveredObject)
                {
                    if (myHoveredObject != null)
                    {
                        loadAncestorsStack(myHoveredObject, myTempStack);
                        dispatch(myTempStack, hoverLeaveEvent(), true);
                    }

                    myHoveredObject = myTopBaseObject;
					dispatch(myHoveredStack, hoverEnterEvent(), true);
                }

                //колесико на любой объект, ведь мы можем ранее нажать через объект, чтобы попасть в подложку (ту же камеру)
                if (myScrollWheelInput != 0)
                {
                    dispatch(myHoveredStack, wheelEvent(myScrollWheelInput), true);
                }

                //левая
                if (!myLBPressed && lbPressed)
                {
                    // The press remembers the object under the cursor and sets the drag origin.
                    myLeftMouseObject = myHoveredStack.get(0);
                    dispatch(myHoveredStack, mousePressEvent(true, true), true);
                    myDragMousesPosition = GameContext.MainCamera.ScreenToWorldPoint(getMousePoint());
                }
                else
                if (myLBPressed && !lbPressed)
                {
                    // Release always sends the release event. A left click follows only if the
                    // release lands on the same object that was pressed and no drag started, and
                    // the press and drag state are then cleared.
                    dispatch(myHoveredStack, mousePressEvent(true, false), true);
                    if (myLeftMouseObject == myHoveredStack.get(0))
                    {
                        if (myDraggedObject == null)
                        {
                            dispatch(myHoveredStack, leftClickEvent(), true);
                        }
                    }
                    clearLeftButton();
                }

                //правая
                if (!myRBPressed && rbPressed)
                {
                    // The right button repeats the left-button flow without drag: a click needs
                    // the press and the release on the same object.
                    myRightMouseObject = myHoveredStack.get(0);
                    dispatch(myHoveredStack, mousePressEvent(false, true), true);
                }
                else
                if (myRBPressed && !rbPressed)
                {
                    dispatch(myHoveredStack, mousePressEvent(false, false), true);
                    if (myRightMouseObject == myHoveredStack.get(0))
                    {
                        dispatch(myHoveredStack, rightClickEvent(), true);
                    }
                    myRightMouseObject = null;
                }
            }

            // From here the stored flags hold this frame's buttons, ready for next frame's edge
            // checks.
            myLBPressed = lbPressed;
            myRBPressed = rbPressed;
            myLBClicked = Input.GetMouseButtonDown(0);
            myRBClicked = Input.GetMouseButtonDown(1);

            // A drag starts once the squared movement from the press point exceeds 0.005, which is
            // about 0.07 world units. After that, any non-zero movement sends a drag event
            // carrying the offset from the drag origin.
            if (myLBPressed && myLeftMouseObject != null)
            {
                Vector2 vector = GameContext.MainCamera.ScreenToWorldPoint(getMousePoint()) - myDragMousesPosition;
                float sqrMagnitude = vector.sqrMagnitude;

                if (sqrMagnitude > 0.005f && myDraggedObject == null)
                {
                    loadAncestorsStack(myLeftMouseObject, myTempStack);
                    dispatch(myTempStack, ddStartEvent(), true);
                    myDraggedObject = myLeftMouseObject;
                }
                else
                if (NIMathUtils.notZero(sqrMagnitude) && myDraggedObject != null)
                {
                    loadAncestorsStack(myDraggedObject, myTempStack);
                    dispatch(myTempStack, ddDragEvent(vector), true);
                }
            }

            // Global click events are scheduled through the job processor rather than fired
            // inline; a left click takes priority over a right click in the same frame.
            if (myLBClicked)
            {
                GameContext.GetLogger(LogLevel.player)?.Log("blue", "left mouse click " + ray.origin);
                GameContext.jobProcessor.Schedule(0, delegate { staticEventRouter.fireEvent(new MouseClickEvent(true)); }, "FireMouseClickEvent");
            }
            else
            if (myRBClicked)
            {
                GameContext.GetLogger(LogLevel.player)?.Log("blue", "right mouse click " + ray.origin);
                GameContext.jobProcessor.Schedule(0, delegate { staticEventRouter.fireEvent(new MouseClickEvent(false)); }, "FireMouseClickEvent");
            }

            // Compares the stored state of every key with Input.GetKey and fires KeyUp or KeyDown
            // only on a change, so a held key fires once.
            for (int i = 0; i < myAllKeyCodes.size(); i++)
            {
                KeyCode keyCode = myAllKeyCodes.get(i);
                int keyCodeIndex = (int)keyCode;
                bool pressed = myPressedKeys.get(keyCodeIndex);
                bool isPressed = Input.GetKey(keyCode);
                if (pressed && (!isPressed))
                {
                    myPressedKeys.setItem(keyCodeIndex, false);
                    GameContext.GetLogger(LogLevel.player)?.Log("blue", "KeyUp: " + keyCode.ToString());
                    staticEventRouter.fireEvent(new KeyUpEvent(keyCode));
                }
                else if ((!pressed) && isPressed)
                {
                    myPressedKeys.setItem(keyCodeIndex, true);
                    GameContext.GetLogger(LogLevel.player)?.Log("blue", "KeyDown: " + keyCode.ToString());
                    staticEventRouter.fireEvent(new KeyDownEvent(keyCode));
                }
            }

            // Each queued shortcut goes first to the focused window's ancestor chain. When that
            // dispatch returns false, it is offered to the windows layer by layer instead.
            if (myShortcutJobs.size() > 0)
            {
                loadAncestorsStack(myFocusBaseObject, myTempStack);
                for (int i = 0; i < myShortcutJobs.size(); i++)
                {
                    EventBase shortcutEvent = EventDispatcher.shortcutEvent(myShortcutJobs.get(i));
                    if (!dispatch(myTempStack, shortcutEvent, true))
                    {
                        dispatchWhileWindowAccessibleForEvents(shortcutEvent);
                    }
                }
            }

            myShortcutJobs.clear();
        }

        /// <summary>
        /// Walks the layers topmost first and each layer's windows from last to first. It stops at
        /// the first window that is not accessible for events, or at the first window whose subtree
        /// handles the event.
        /// </summary>
        private void dispatchWhileWindowAccessibleForEvents(EventBase shortcutEvent)
        {
            for (int i = myLayers.Count - 1; i >= 0; i--)
            {
                WindowsLayer layer = myLayers[i];
                IIndexedCollection<BaseObject> windows = layer.getWindows();
                for (int j = windows.GetCount() - 1; j >= 0; j--)
                {
                    BaseObject obj = windows.GetItem(j);
                    bool breakNow;
                    if (!layer.isWindowAccessibleForEvents(obj, out breakNow))
                    {
                        return;
                    }
                    // A window's descendants are listed first and the window itself last.
                    loadDeepChildrenStack(obj, myTempStack);
                    myTempStack.push(obj);
                    if (dispatch(myTempStack, shortcutEvent, false))
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// While blocked, isKeyPressed reports false outside editor mode.
        /// </summary>
        public void blockKeyPressed(bool block)
        {
            myKeyBlock = block;
        }

		/// <summary>
		/// Answers from the state recorded by the key poll. Left and right Shift are also checked
		/// live, so they can read as pressed before the poll has recorded them.
		/// </summary>
		public bool isKeyPressed(KeyCode keyCode)
        {
            if (myKeyBlock && !GameContext.EditorMode)
            {
                return false;
            }

            if (myPressedKeys.get((int)keyCode))
            {
                return true;
            }

            switch (keyCode)
            {
                case KeyCode.LeftShift:
                    return Input.GetKey(KeyCode.LeftShift);
                case KeyCode.RightShift:
                    return Input.GetKey(KeyCode.RightShift);
            }

            return false;
        }
		
		public bool isAnyShiftPressed()
		{
			return isKeyPressed(KeyCode.LeftShift) || isKeyPressed(KeyCode.RightShift);
		}
		
		public bool isAnyAltPressed()
		{
			return isKeyPressed(KeyCode.LeftAlt) || isKeyPressed(KeyCode.RightAlt);
		}
		
		public bool isAnyControlPressed()
		{
			return isKeyPressed(KeyCode.LeftControl) || isKeyPressed(KeyCode.RightControl);
		}

        #region fog screen logic

        /// <summary>
        /// Dims the screen behind a window with a pooled hide screen; a window that already has one
        /// is left alone. A fog window is added too and destroyed when the fade-in ends, or when
        /// showTween ends if one is passed. This method sets that tween's completion but does not
        /// start it.
        /// </summary>
        public void createHideScreen(BaseObject window, ITween showTween = null, ActionHandler completedDelegate = null)
        {
            if(checkForDuplicateHideScreens(window)) { return; } 
            BaseObject fogScreen = createFogScreen();

            BaseObject hideScreen = getHideScreen();
                        
            // The pooled fade tween is rewound and the alpha reset to 0, so a reused screen fades
            // in again from fully clear.
            ITween tween = EntityUtils.getTweenFromTweenComponent(hideScreen.getEntity(), SystemStrings.str_alphaTweenShow);
            hideScreen.setAlpha(0);
            tween.rewind();
            if (showTween == null)
            {
                tween.setTweenCompletedDelegate(delegate
                {
                    fogScreen.destroy();
                    if (completedDelegate != null) { completedDelegate(); }
                });
            }
            else
            {
                showTween.setTweenCompletedDelegate(delegate
                {
                    fogScreen.destroy();
                    if (completedDelegate != null) { completedDelegate(); }
                });
            }
            TweenEngine.addTween(tween);

            addHideScreenToWindow(window, hideScreen);
        }

        /// <summary>
        /// True when the window already has a hide screen registered.
        /// </summary>
        private bool checkForDuplicateHideScreens(BaseObject window)
        {
            if(myHideScreenWindowStack.getData(window)!=null){ return true; }
            return false;
        }

        /// <summary>
        /// Reuses the first inactive screen in the pool and grows the pool only when every screen
        /// is active.
        /// </summary>
        private BaseObject getHideScreen()
        {
            createHideScreens();
            List<BaseObject> hideScreenList = myHideScreens[SystemStrings.strsyswhitepixel];
            for (int i = 0; i < hideScreenList.Count; i++)
            {
                BaseObject hideScreen = hideScreenList[i];
                if (!hideScreen.isActive())
                {
                    return hideScreen;
                }
            }

            return createNewHideScreen();
        }
        
        /// <summary>
        /// On first use it creates the pool with two screens, one per pass of the loop.
        /// </summary>
        private static void createHideScreens()
        {
            if (myHideScreens == null)
            {
                myHideScreens = new HashMap<Str, List<BaseObject>>(false, "");
                myHideScreens.Put(SystemStrings.strsyswhitepixel, new List<BaseObject>());

                for (int i = 1; i >= 0; i--)
                {
                    createNewHideScreen();
                }
            }
        }

        /// <summary>
        /// Builds a black screen, adds it to the pool inactive and parked, sizes it to the visible
        /// window and gives it a fade tween stored on its tween component. The screen resizes
        /// itself whenever SerializerEventOne fires.
        /// </summary>
        private static BaseObject createNewHideScreen()
        {
            float hideScreenAlpha = 1f;
            BaseObject hideScreen = MeshAnimatorClass.build(SystemStrings.strsyswhitepixel, false);
            myHideScreens[SystemStrings.strsyswhitepixel].Add(hideScreen);
            hideScreen.RGBT = Color.black;
            hideScreenAlpha = 0.4f;
            hideScreen.listenEvents(delegate (SerializerEventOne evt)
            {
                setHideScreenSizeAndPosition(hideScreen);
            });
            hideScreen.setActive(false);
            hideScreen.setCalcVars(null);
            park(hideScreen);

            //можно позиционировать в любой момент
            setHideScreenSizeAndPosition(hideScreen);

            hideScreen.name = "HideScreen";

            // Fades from 0 to an alpha of 0.4 over 0.3 seconds, linearly.
            ITween tween = new Tween(0.3f, 0, hideScreenAlpha, EaseLinear.easeNone, delegate (float value)
            {
                hideScreen.setAlpha(value);
            });
            EntityUtils.addTweenToTweenComponent(hideScreen.getEntity(), SystemStrings.str_alphaTweenShow, tween);

            return hideScreen;
        }

        /// <summary>
        /// Sizes the screen to the visible window and then lengthens one side to offset the scale.
        /// With scale (2, 1) and a height of 10.8, the height becomes 10.8 / 1 * 2 = 21.6. The
        /// screen is then centred on the visible window.
        /// </summary>
        private static void setHideScreenSizeAndPosition(BaseObject hideScreen)
        {
            NIContainer visibleWindow = GameContext.windowManager.MainVisibleAppWindow;
            float visibleWindowHeight = visibleWindow.getWindowHeight();
            float visibleWindowWidth = visibleWindow.getWindowWidth();

            hideScreen.setWindowHeight(visibleWindowHeight);
            hideScreen.setWindowWidth(visibleWindowWidth);

            Vector3 hideScreenScale = hideScreen.TransformDataComponent.GetScaleVector2();

            if (hideScreenScale.x > hideScreenScale.y)
            {
                hideScreen.setWindowHeight(visibleWindowHeight / hideScreenScale.y * hideScreenScale.x);
            }
            else
            {
                hideScreen.setWindowWidth(visibleWindowWidth / hideScreenScale.x * hideScreenScale.y);
            }

            Anchor.AlignCenter(hideScreen.getAlignmentHolder(), GameContext.windowManager.MainVisibleAppWindow.getAlignmentHolder(), 0, 0, Anchor.CENTER);
        }

        /// <summary>
        /// Deactivating the screen returns it to the pool, where getHideScreen can pick it again;
        /// the window link is removed as well.
        /// </summary>
        public static void disableHideScreen(BaseObject window)
        {
            BaseObject hideScreen = myHideScreenWindowStack.getData(window);
            if (hideScreen != null)
            {
                hideScreen.setActive(false);
                myHideScreenWindowStack.remove(window);
            }
        }

        /// <summary>
        /// Records the pairing, puts the screen at world X and Y 0 one unit deeper than the window,
        /// copies the resulting local position into TransformDataComponent, and activates the
        /// screen.
        /// </summary>
        private static void addHideScreenToWindow(BaseObject window, BaseObject hideScreen)
        {
            myHideScreenWindowStack.add(window, hideScreen);
            //вверху парковка обнуляет позицию - сме5на parent
            Transform tr = hideScreen.transform;
            tr.position = new Vector3(0, 0, window.transform.position.z + 1);
            hideScreen.TransformDataComponent.SetPosition(tr.localPosition);
            hideScreen.setActive(true);
        }

        #endregion
    }
}
