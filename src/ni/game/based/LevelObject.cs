/*
 * Acts as the root scene object of a game level. It loads the level's JSON description through a
 * cache of up to ten parsed files, then pulls the level strings and start values from the game
 * data model. From those it produces resource events, a time-sorted booster list, the star time
 * thresholds, and weather, darkness and lightning effects. Scrolling state lives in static fields:
 * initializeScrollZone records the bounds, drag events move the level through clampPosition, which
 * also notifies listeners, and the minimap maps a click to a position. Static members also hold
 * the current instance, the level scale, the magnet flag and two queues of deferred link handlers.
 * loadBoosters, reached from onLoaded, only sees start values that loadLevelParameters or
 * setStartValue stored before it ran.
 */
using System;
using System.Collections.Generic;
using Animation2;
using App;
using App.Coloring;
using App.Processing;
using Collections;
using Components;
using Core;
using Events;
using ni.algo.graph;
using ni.animation;
using ni.animation.mesh;
using ni.core;
using ni.events;
using ni.game.achievements;
using ni.game.gameresources.events;
using ni.game.logic;
using ni.game.spots;
using ni.game.tutorial;
using ni.serialization;
using ni.tween;
using ni.tween.ease;
using ni.ui;
using ni.ui.levelui;
using ni.utils.calc;
using ni.utils.material;
using ni.utils.math;
using ni.utils.mesh;
using ni.utils.str;
using UnityEngine;
using Variable = ni.utils.calc.Variable;
using Entity = Core.Entity;
using TweenRegistry = Components.TweenRegistry;

namespace ni.game.based
{
    /// <summary>
    /// Root object of a level. Adding or removing a child sets the local scale to one for the
    /// duration of the base call and restores it afterwards.
    /// </summary>
    public class LevelObject : SceneBaseObject
    {
        /// <summary>
        /// Listener signature used by clampPosition. The widths are scaled by the level's transform
        /// scale, and view width and height are the full window size. posX and posY are the clamped
        /// position's distance from the right and bottom clamp limits, and they stay zero on an
        /// axis where the level is pinned because it fits inside the window.
        /// </summary>
        public delegate void OnLevelClampPosition(float levelWidth, float levelHeight, Vector2 levelPosition, float viewWidth, float viewHeight, float posX, float posY);

        /// <summary>
        /// Marker event with no data; the single static instance myEnableTerrainColliderEvent is
        /// the one exposed.
        /// </summary>
        public class EnableTerrainColliderEvent : AbstractEvent
        {
        }

        /// <summary>
        /// Fired through the event router by every assignment to the magnet property, even when the
        /// value does not change.
        /// </summary>
        public class MagnetChangedEvent : AbstractEvent
        {
        }

        /// <summary>
        /// Fired through the event router by every assignment to levelScale, including the reset to
        /// 1 in onPreLoaded.
        /// </summary>
        public class LevelScaleChangedEvent : AbstractEvent
        {
        }

        /// <summary>
        /// Key into the game data model, and the fallback level name. setLevelNum only accepts
        /// values of 1 and above.
        /// </summary>
        private int myLevelNum;
        protected Str myLevelName;
        /// <summary>
        /// Stored in milliseconds and already multiplied by ThreeStarsLevelTimeMul in
        /// loadLevelParameters. The two-star and one-star times are derived from this value.
        /// </summary>
        private float myLevel3StarsTimeInMilliseconds;
        private bool myCompleted;
        private ParticlesObject myWeatherObject;
        private BaseObject myDarknessObject;
        /// <summary>
        /// Stays null until loadLevelParameters runs, so getLevelString returns empty and
        /// setLevelString ignores writes before then.
        /// </summary>
        protected HashMap<Str, Str> myLevelStrings;
        /// <summary>
        /// Filled by loadLevelParameters, or created empty by setStartValue or getStartValue when
        /// still null.
        /// </summary>
        private LevelData myStartValues;
        /// <summary>
        /// The serializer last passed to _unSerializeImpl. When it comes from the cache it is the
        /// same object shared by every load of that path.
        /// </summary>
        private JsonSerializer mySerializer;
        /// <summary>
        /// The level sits at z = -myScaleForZ, so the default 0.2 places it at z = -0.2.
        /// </summary>
        private float myScaleForZ = 0.2f;

        /// <summary>
        /// Returned by getSpotGraph. Nothing in this class adds nodes to it.
        /// </summary>
        protected readonly Graph<SpotNode> myGraph = new Graph<SpotNode>();

        /// <summary>
        /// Called by clampPosition in reverse order of registration. The 8 is only the starting
        /// capacity.
        /// </summary>
        private readonly ItemList<OnLevelClampPosition> myOnLevelClampPositionListeners =
            new ItemList<OnLevelClampPosition>(8);

        /// <summary>
        /// Kept sorted by ascending timeToEnable through the insertion loop in loadBoosters.
        /// </summary>
        private readonly List<BoosterTimePair> myBoosterNamesAndTimes = new List<BoosterTimePair>();
        private AudioSource myRainSound;

        /// <summary>
        /// Static, so handlers queued by any level share one queue. processDeferredLinks runs the
        /// queue and then empties it.
        /// </summary>
        private static readonly ItemList<ActionHandler> myDeferredLinking = new ItemList<ActionHandler>(8);
        /// <summary>
        /// Same pattern as myDeferredLinking, drained by processDeferredNavigationLinks.
        /// </summary>
        private static readonly ItemList<ActionHandler> myDeferredNavigationLinking = new ItemList<ActionHandler>(8);

        public bool isLevelLoaded;
        private bool myIsScrollableLayerScrollLocked;

        /// <summary>
        /// World-space scroll bounds, equal to the local bounds plus the scroll zone's local
        /// position. They keep the defaults of ±15 by ±8 until initializeScrollZone runs, and
        /// weather placement reads them.
        /// </summary>
        public static float MinLevelX { get; private set; } = -15f;
        public static float MinLevelY { get; private set; } = -8f;
        public static float MaxLevelX { get; private set; } = 15f;
        public static float MaxLevelY { get; private set; } = 8f;

        /// <summary>
        /// Local bounds minus the scroll zone's local position, used by clampPosition and
        /// setLevelPositionFromMiniMap. All four are zero until initializeScrollZone runs.
        /// </summary>
        private static float minLevelSize_X = 0;
        private static float minLevelSize_Y = 0;
        private static float maxLevelSize_X = 0;
        private static float maxLevelSize_Y = 0;

        private bool myIsScrollInitialized;
        private ParticlesObject myAutoLightning;
        /// <summary>
        /// Id of the most recently scheduled lightning job. Each reschedule overwrites it, so
        /// stopLightning cancels the pending one.
        /// </summary>
        private int lightningJob;
        public static readonly Str str_blackPixelPath = Str.create("blackpixel");
        public static readonly Str str_whitePixelPath = Str.create("whitepixel");
        /// <summary>
        /// Set by createLevelObject and returned by getLevelObject, which makes it the single
        /// current level for static callers.
        /// </summary>
        private static LevelObject levelObject;
        /// <summary>
        /// Divides drag offsets in bubbleDDDragEvent. At scale 2, a 10-unit drag moves the level 5
        /// units.
        /// </summary>
        private static float myLevelScale = 1;
        private static bool myMagnet = false;
        /// <summary>
        /// Scale saved by temporaryResetLevelScale while isLevelScalePreserved is true, and written
        /// back by restoreLevelScaleAfterTemporaryReset.
        /// </summary>
        private UnityEngine.Vector3 preservedLevelScale = Vector3.one;
        public static float gridStepX = 0;
        public static float gridStepY = 0;
        private bool isLevelScalePreserved = false;

        /// <summary>
        /// The handler only runs when processDeferredLinks is next called.
        /// </summary>
        public static void addDeferredLink(ActionHandler link)
        {
            myDeferredLinking.add(link);
        }

        public static void addDeferredNavigationLink(ActionHandler link)
        {
            myDeferredNavigationLinking.add(link);
        }

        public Graph<SpotNode> getSpotGraph()
        {
            return myGraph;
        }

        /// <summary>
        /// If a reset is already active, the inner reset is skipped but the restore still runs, so
        /// the scale comes back when this call ends.
        /// </summary>
        public override void addChild(BaseObject baseObject, UnityEngine.Vector3 position = new UnityEngine.Vector3(),
            bool ignoreResize = false)
        {
            temporaryResetLevelScale();
            base.addChild(baseObject, position, ignoreResize);
            restoreLevelScaleAfterTemporaryReset();
        }

        public override void removeChild(BaseObject baseObject)
        {
            temporaryResetLevelScale();
            base.removeChild(baseObject);
            restoreLevelScaleAfterTemporaryReset();
        }

        /// <summary>
        /// NearestWorkerFinder is started before any handler runs. Each handler runs in its own
        /// try, so an exception is registered with the error manager and the remaining handlers
        /// still run. The queue is cleared only after the loop, so no handler runs twice across
        /// calls.
        /// </summary>
        protected static void processDeferredLinks()
        {
            NearestWorkerFinder.start();
            for (int i = 0; i < myDeferredLinking.size(); i++)
            {
                try
                {
                    myDeferredLinking.get(i).Invoke();
                }
                catch (Exception e)
                {
                    GameContext.errorManager.registerException(e);
                }
            }

            myDeferredLinking.clear();
        }

        /// <summary>
        /// Same contract as processDeferredLinks but without starting NearestWorkerFinder: every
        /// failure is registered, and the queue is emptied at the end.
        /// </summary>
        protected static void processDeferredNavigationLinks()
        {
            for (int i = 0; i < myDeferredNavigationLinking.size(); i++)
            {
                try
                {
                    myDeferredNavigationLinking.get(i).Invoke();
                }
                catch (Exception e)
                {
                    GameContext.errorManager.registerException(e);
                }
            }

            myDeferredNavigationLinking.clear();
        }

        public void setScrollLocked(bool isLocked)
        {
            myIsScrollableLayerScrollLocked = isLocked;
        }

        /// <summary>
        /// Scrolling counts as locked when it was locked explicitly, when initializeScrollZone has
        /// not run yet, or when the window manager reports this level as not accessible for events.
        /// </summary>
        protected bool isScrollLocked()
        {
            return myIsScrollableLayerScrollLocked || !isScrollInitialized() ||
                   !GameContext.windowManager.isWindowAccessibleForEvents(this);
        }

        /// <summary>
        /// Gives the level a ±100000 box so its collider covers practically any pointer position
        /// until real scroll bounds exist.
        /// </summary>
        public override void onObjectCreated()
        {
            base.onObjectCreated();
            
            createTempScrollBounds(this, -100000, -100000, 100000, 100000);
        }

        /// <summary>
        /// Sets the AABB on z = 0 and applies it, then registers the object's own collider for
        /// hover with a null handler.
        /// </summary>
        public static void createTempScrollBounds(BaseObject baseObject, float minX, float minY, float maxX, float maxY)
        {
            UnityEngine.Bounds aabbBounds = new Bounds
            {
                min = new Vector3(minX, minY, 0),
                max = new Vector3(maxX, maxY, 0)
            };
            
            baseObject.setMaxAABB(aabbBounds);
            baseObject.applyModifications();
            baseObject.registerHoverCollider(baseObject.getCollider(), null);
        }
        
        /// <summary>
        /// Ignored in editor mode or while scrolling is locked. It also does nothing unless drag is
        /// enabled and the object is not already moving.
        /// </summary>
        public override void bubbleDDDragEvent(Vector2 offsetValue, IEvent ddDragEvent)
        {
            if (GameContext.EditorMode || isScrollLocked())
            {
                return;
            }

            if (myDDEnabled && !isMoving)
            {
                // The target is the drag start position plus the screen offset divided by the
                // level scale, so dragging feels the same at every zoom.
                float posX = myStartDDPosition.x + offsetValue.x / levelScale;
                float posY = myStartDDPosition.y + offsetValue.y / levelScale;
                float resX = posX;
                float resY = posY;
                if (magnet)
                {
                    // With magnet on, the target is snapped by positionByMagnet before it is used.
                    Vector2 newValue = positionByMagnet(posX, posY);
                    resX = newValue.x;
                    resY = newValue.y;
                }

                if (myDragDelegate != null)
                {
                    // A drag delegate receives the movement relative to the current position and
                    // takes over the move, so no clamping happens on this path.
                    myDragDelegate(new Vector2(resX, resY) - (Vector2) TransformDataComponent.GetPosition(), this);
                }
                else
                {
                    // Without a delegate, the target is clamped to the scroll zone, which also
                    // notifies the clamp listeners, and only x and y are written.
                    Vector3 newPosition = clampPosition(new Vector3(resX, resY));
                    TransformDataComponent.SetX(newPosition.x);
                    TransformDataComponent.SetY(newPosition.y);
                    TransformDataComponent.ApplyChanges();
                }
            }
        }

        public static Vector2 ScrollZoneLocalPosition { get; private set; }
        /// <summary>
        /// Example: minX = -20, maxX = 20 and localPosition.x = 5 give MinLevelX = -15 and
        /// MaxLevelX = 25, while minLevelSize_X = -25 and maxLevelSize_X = 15. It marks scrolling
        /// as initialized and then asks WindowManager to set its minimum scale.
        /// </summary>
        protected void initializeScrollZone(float minX, float minY, float maxX, float maxY, Vector2 localPosition)
        {
            MinLevelX = minX + localPosition.x;
            MinLevelY = minY + localPosition.y;
            MaxLevelX = maxX + localPosition.x;
            MaxLevelY = maxY + localPosition.y;
            
            minLevelSize_X = minX - localPosition.x;
            minLevelSize_Y = minY - localPosition.y;
            maxLevelSize_X = maxX - localPosition.x;
            maxLevelSize_Y = maxY - localPosition.y;
            
            myIsScrollInitialized = true;
            ScrollZoneLocalPosition = localPosition;
            WindowManager.setMinScale();
        }

        protected Vector2 getScrollableAreaPosition()
        {
            return TransformDataComponent.GetPosition();
        }

        protected override bool isScrollInitialized()
        {
            return myIsScrollInitialized;
        }

        public void addOnLevelClampPositionListener(OnLevelClampPosition listener)
        {
            myOnLevelClampPositionListeners.add(listener);
        }

        /// <summary>
        /// Computes the allowed range per axis from the scaled local bounds and the main window's
        /// half size. Example: scale 1, bounds -25..15 and window width 20 give minLevelX = -15 and
        /// maxLevelX = 5, so x = 8 becomes 5.
        /// </summary>
        public Vector2 clampPosition(Vector2 position)
        {
            float lX = TransformDataComponent.GetScaleX();
            float lY = TransformDataComponent.GetScaleY();
            
            NIContainer c = GameContext.windowManager.MainVisibleAppWindow;
            float halfWindowWidth = c.getWindowWidth() / 2f;
            float halfWindowHeight = c.getWindowHeight() / 2f;
            float minWindowX = -c.getWindowWidth() / 2f;
            float minWindowY = -c.getWindowHeight() / 2f;
            
            float minLevelX = lX * minLevelSize_X + halfWindowWidth;
            float maxLevelX = lX * maxLevelSize_X + minWindowX;
            float minLevelY = lY * minLevelSize_Y + halfWindowHeight;
            float maxLevelY = lY * maxLevelSize_Y + minWindowY;
            
            // When the scaled level is narrower than the window, min exceeds max and the axis is
            // pinned to the min value. Example: bounds -5..5 and width 20 give min 5 and max -5,
            // so x = 5.
            bool fixXNeeded = minLevelX > maxLevelX;
            bool fixYNeeded = minLevelY > maxLevelY;
            
            if (!fixXNeeded)
            {
                position.x = Mathf.Clamp(position.x, minLevelX, maxLevelX);
            }
            else
            {
                position.x = minLevelX;
            }

            if (!fixYNeeded)
            {
                position.y = Mathf.Clamp(position.y, minLevelY, maxLevelY);
            }
            else
            {
                position.y = minLevelY;
            }

            // Width and height are only made positive for listeners on a pinned axis. They are
            // computed whether or not any listener is registered.
            float levelWidth = lX * (maxLevelSize_X - minLevelSize_X);
            float levelHeight = lY * (maxLevelSize_Y - minLevelSize_Y);

            float viewWidth = halfWindowWidth - minWindowX;
            float viewHeight = halfWindowHeight - minWindowY;
            
            if (myOnLevelClampPositionListeners.size() > 0)
            {
                float posX = 0;
                if (!fixXNeeded)
                {
                    posX = maxLevelX - position.x;
                }
                else
                {
                    if (levelWidth < 0)
                    {
                        levelWidth = -levelWidth;
                    }
                }
                float posY = 0;
                if (!fixYNeeded)
                {
                    posY = position.y - minLevelY;
                }
                else
                {
                    if (levelHeight < 0)
                    {
                        levelHeight = -levelHeight;
                    }
                }
                
                // Listeners run from the last registered to the first, and each receives the
                // clamped position.
                for (int i = myOnLevelClampPositionListeners.size() - 1; i >= 0; i--)
                {
                    myOnLevelClampPositionListeners.get(i).Invoke(levelWidth, levelHeight, position, viewWidth, viewHeight, posX, posY);
                }
            }
            return position;
        }
        
        /// <summary>
        /// Maps a click in the range [-halfMap, halfMap] proportionally onto [-halfLevel,
        /// halfLevel], then subtracts the scaled scroll zone offset. Example: x = 50, halfMapWidth
        /// = 100 and levelWidth = 40 give 0.5 * 20 = 10, minus localPosition.x * scaleX.
        /// </summary>
        public void setLevelPositionFromMiniMap(Vector2 mapClickedPosition, float halfMapWidth, float halfMapHeight)
        {
            float lX = TransformDataComponent.GetScaleX();
            float lY = TransformDataComponent.GetScaleY();

            float levelWidth = lX * (maxLevelSize_X - minLevelSize_X);
            float levelHeight = lY * (maxLevelSize_Y - minLevelSize_Y);

            float halfLevelWidth = levelWidth / 2;
            float halfLevelHeight = levelHeight / 2;
            
            float x = mapClickedPosition.x / halfMapWidth * halfLevelWidth - ScrollZoneLocalPosition.x * lX;
            float y = mapClickedPosition.y / halfMapHeight * halfLevelHeight - ScrollZoneLocalPosition.y * lY;

            setScrollableAreaPosition(new Vector2(x, y));
        }
        

        /// <summary>
        /// Wheel zoom is ignored in editor mode.
        /// </summary>
        public override void bubbleWheelEvent(float wheelValue, IEvent evt)
        {
            if (GameContext.EditorMode)
            {
                return;
            }
            scaleByMouseWheel(wheelValue);
        }

        protected bool openPauseOnFocusLost => true;

        public LevelData startValues => myStartValues;

        /// <summary>
        /// Also moves the level to (0, 0, -scaleForZ) at once, which resets x and y too.
        /// </summary>
        public void setScaleForZ(float scaleForZ)
        {
            myScaleForZ = scaleForZ;
            TransformDataComponent.SetPosition(new Vector3(0, 0, -1 * myScaleForZ));
        }

        public void setCompleted(bool isCompleted)
        {
            myCompleted = isCompleted;
        }

        public bool isCompleted()
        {
            return myCompleted;
        }

        /// <summary>
        /// Overridable hook; the base version does nothing.
        /// </summary>
        public virtual void saveCheckPoint(ActionHandler afterSaveDelegate = null)
        {

        }

        public virtual void setReadyToStart(bool value)
        {
        }

        /// <summary>
        /// Because the base returns false, the focus-loss handler in onLoaded only opens the pause
        /// menu in subclasses that override this.
        /// </summary>
        public virtual bool isReadyToStart()
        {
            return false;
        }

        public virtual bool isPauseListenerAlive()
        {
            return true;
        }

        /// <summary>
        /// The level name is written before the base data.
        /// </summary>
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("levelName", myLevelName);
            base.serialize(serializer);
        }

        public VariablesList getStartValues()
        {
            return myStartValues;
        }

        /// <summary>
        /// Returns Str.Empty when the strings have not been loaded yet or the key is absent.
        /// </summary>
        public Str getLevelString(Str levelString)
        {
            if (myLevelStrings != null && myLevelStrings.ContainsKey(levelString))
            {
                return myLevelStrings[levelString];
            }

            return Str.Empty;
        }

        /// <summary>
        /// Writes are dropped until loadLevelParameters has loaded the strings.
        /// </summary>
        public void setLevelString(Str levelString, Str value)
        {
            if (myLevelStrings != null)
            {
                myLevelStrings.Put(levelString, value);
            }
        }

        public int getLevelNum()
        {
            return myLevelNum;
        }

        /// <summary>
        /// Throws GameDataException for zero or negative numbers, so level numbers start at 1.
        /// </summary>
        public void setLevelNum(int num)
        {
            if (num <= 0)
            {
                throw new GameDataException("Trying to set zero or negative level num: " + num);
            }

            myLevelNum = num;
        }

        public override Str getWindowName()
        {
            return myLevelName;
        }

        public void setLevelName(Str levelName)
        {
            myLevelName = levelName;
        }
        
        /// <summary>
        /// Uses the same formula as getLevel1StarsTime. Example: ratios of 0.5 and 0.5 with a
        /// three-star time of 60000 give 120000.
        /// </summary>
        public float getLevelMaxTime()
        {
            return (ConfigConstants.TwoStarsTimeRatio() + ConfigConstants.OneStarTimeRatio() +1) * getLevel3StarsTime();
        }

        public virtual float getLevel3StarsTime()
        {
            return myLevel3StarsTimeInMilliseconds;
        }

        public float getLevel2StarsTime()
        {
            // Example: TwoStarsTimeRatio 0.5 and a three-star time of 60000 give 90000.
            return (ConfigConstants.TwoStarsTimeRatio() +1) * getLevel3StarsTime();
        }

        public float getLevel1StarsTime()
        {
            return (ConfigConstants.OneStarTimeRatio() + ConfigConstants.TwoStarsTimeRatio() +1) * getLevel3StarsTime();
        }

        public JsonSerializer getSerializer()
        {
            return mySerializer;
        }

        /// <summary>
        /// LevelSetActiveEvent is fired after the base has applied the new active state.
        /// </summary>
        protected override void onSetActive(bool isActive)
        {
            base.onSetActive(isActive);
            GameContext.eventRouter.fireEvent(new LevelSetActiveEvent(this, isActive));
        }

        /// <summary>
        /// Keeps the serializer so getSerializer can return it. A missing or empty name falls back
        /// to the level number, so level 7 becomes "7".
        /// </summary>
        protected override void _unSerializeImpl(JsonSerializer serializer)
        {
            mySerializer = serializer;
            myLevelName = serializer.getStr("levelName");
            if (Str.isNullOrEmpty(myLevelName))
            {
                myLevelName = Str.create(myLevelNum.ToString());
            }

            // Children are destroyed immediately and from the last index down, so the remaining
            // indices stay valid while the loop runs. The base unserialize then starts from an
            // empty hierarchy.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(transform.GetChild(i).gameObject);
            }

            // The level is moved back to (0, 0, -myScaleForZ) before the base reads its data.
            prepareStructure();
            base._unSerializeImpl(serializer);
        }

        /// <summary>
        /// For each start variable, the value is converted to float, the matching achievement
        /// counter is reduced by it, and a ResourceSetEvent carries it. Nothing happens when no
        /// start values exist.
        /// </summary>
        public virtual void applyStartValues()
        {
            if (myStartValues != null)
            {
                myStartValues.forEach((Variable variable) =>
                {
                    AchieveManager.reduceAchieveCounter(variable.getName(), TypeConvert.asFloat(variable.getValue()));
                    GameContext.eventRouter.fireEvent(new ResourceSetEvent(variable.getName(), TypeConvert.asFloat(variable.getValue())));
                });
            }
        }

        /// <summary>
        /// Does nothing in editor mode or without start values. Any previous weather object is
        /// destroyed first. Particles need both an animator and a sequence, and only "rain" or
        /// "snow" creates them, while darkness depends only on IsDarkness.
        /// </summary>
        public void createWeatherEffects()
        {
            if (GameContext.EditorMode)
            {
                return;
            }

            if (myStartValues != null)
            {
                if (myWeatherObject != null)
                {
                    myWeatherObject.destroy();
                }
                
                if (!string.IsNullOrEmpty(myStartValues.WeatherAnimator) && !string.IsNullOrEmpty(myStartValues.WeatherSequence))
                {
                    if (myStartValues.Weather == "rain")
                    {
                        // Only rain plays a sound, and its source is kept so stopWeatherObject can
                        // stop it.
                        myRainSound = GameContext.audioManager.PlaySound(Str.create("rain"), true);
                        
                        myWeatherObject = ParticlesEffects.rain(Str.create(myStartValues.WeatherAnimator),
                            Str.create(myStartValues.WeatherSequence), myStartValues.WeatherStartSizeX,
                            myStartValues.WeatherStartSizeY, myStartValues.WeatherParticleAngle+myStartValues.WeatherAngle, myStartValues.WeatherIntensity,
                            myStartValues.WeatherSpeed);
                        myWeatherObject.TransformDataComponent.SetLocalPosition(true);
                        addChild(myWeatherObject);
                        
                        ParticleSystem system = myWeatherObject.ParticleSystem;
                        // Unity particle modules are handles to the live system, so assigning
                        // through these local copies changes the emitter.
                        ParticleSystem.EmissionModule emission = system.emission;
                        emission.rateOverTime = 150;
                    
                        ParticleSystem.MainModule main = system.main;
                        main.maxParticles = 4000;
                    
                        ParticleSystem.ShapeModule shape = system.shape;
                        // The emitter is centered horizontally on the world bounds at their top
                        // edge and z = -150. With the defaults ±15, x = 0 and the radius is 30.
                        shape.radius = MaxLevelX - MinLevelX;

                        myWeatherObject.transform.localPosition = new Vector3((MaxLevelX - MinLevelX)/2 + MinLevelX, MaxLevelY, -150);
                        myWeatherObject.transform.eulerAngles = new Vector3(90, 0f, 0f);

                        // A negative WeatherAngle tilts the emitter off vertical the opposite way
                        // to a positive one. Example: -20 gives (70, 90, 90) and 20 gives (70,
                        // 270, 270).
                        if (myStartValues.WeatherAngle < 0)
                        {
                            myWeatherObject.transform.eulerAngles = new Vector3(90 + myStartValues.WeatherAngle, 90, 90);
                        }
                        else if (myStartValues.WeatherAngle > 0)
                        {
                            myWeatherObject.transform.eulerAngles = new Vector3(90 - myStartValues.WeatherAngle, 270, 270);
                        }
                        
                        if (myStartValues.IsLightning)
                        {
                            createLightningEffectJob(myWeatherObject);
                        }

                    }
                    else if (myStartValues.Weather == "snow")
                    {
                        myWeatherObject = ParticlesEffects.snow(Str.create(myStartValues.WeatherAnimator),
                            Str.create(myStartValues.WeatherSequence), myStartValues.WeatherStartSizeX,
                            myStartValues.WeatherStartSizeY, myStartValues.WeatherParticleAngle + myStartValues.WeatherAngle, myStartValues.WeatherIntensity,
                            myStartValues.WeatherSpeed);
                        myWeatherObject.TransformDataComponent.SetLocalPosition(true);
                        addChild(myWeatherObject);
                        
                        // Particle lifetime grows with level height. The default height of 16
                        // gives 6 * 16 / 10.8 ≈ 8.9.
                        float lifeTimeMin = 6 * (MaxLevelY - MinLevelY) / 10.8f;
                    
                        ParticleSystem system = myWeatherObject.ParticleSystem;
                        ParticleSystem.EmissionModule emission = system.emission;
                        emission.rateOverTime = 150;
                    
                        ParticleSystem.MainModule main = system.main;
                        main.startLifetime = new ParticleSystem.MinMaxCurve(lifeTimeMin);
                        main.maxParticles = 4000;

                        ParticleSystem.ShapeModule shape = system.shape;
                        shape.radius = MaxLevelX - MinLevelX;
                    
                        myWeatherObject.transform.localPosition = new Vector3((MaxLevelX - MinLevelX)/2 + MinLevelX, MaxLevelY, -150);
                        myWeatherObject.transform.eulerAngles = new Vector3(90, 0f, 0f);

                        if (myStartValues.WeatherAngle < 0)
                        {
                            myWeatherObject.transform.eulerAngles = new Vector3(90 + myStartValues.WeatherAngle, 90, 90);
                        }
                        else if (myStartValues.WeatherAngle > 0)
                        {
                            myWeatherObject.transform.eulerAngles = new Vector3(90 - myStartValues.WeatherAngle, 270, 270);
                        }
                        
                        if (myStartValues.IsLightning)
                        {
                            createLightningEffectJob(myWeatherObject);
                        }

                    }
                }
                
                // Checked even when no weather particles were created.
                if (myStartValues.IsDarkness)
                {
                    createDarknessEffect(myStartValues.DarknessAlpha);
                }
            }
        }
        
        /// <summary>
        /// Sets the fourth component of the HSLA adjustment, with the other three at zero, on the
        /// darkness object's shared material. It does nothing until createDarknessEffect has run.
        /// </summary>
        public void setDarknessAlpha(float darknessAlpha = 0f)
        {
            if (myDarknessObject != null)
            {
                MeshRenderer darknessMeshRenderer =
                    myDarknessObject.GetComponent<MeshRenderer>();
                if (darknessMeshRenderer.sharedMaterial != null)
                {
                    darknessMeshRenderer.sharedMaterial.SetVector(MaterialUtils._HSLAAdjust,
                        new Vector4(0, 0, 0, darknessAlpha));
                }
            }
        }
        
        /// <summary>
        /// Stops the particle loop and the rain sound, then cancels the pending lightning job.
        /// </summary>
        public void stopWeather()
        {
            stopWeatherObject();
            stopLightning();
        }
        
        public void stopWeatherObject()
        {
            if (myWeatherObject != null)
            {
                // Only turns looping off; the object itself is not destroyed here.
                myWeatherObject.loop = false;
            }

            if (myRainSound != null)
            {
                myRainSound.Stop();
            }
        }

        public void stopLightning()
        {
            GameContext.gameplayProcessor.Cancel(lightningJob);
        }

        /// <summary>
        /// The plane is sized from the world position of the screen's top-right corner. Any
        /// existing material is released through MaterialUtils before a fog material with the black
        /// pixel texture replaces it. It sits at z = -150 like the weather.
        /// </summary>
        private void createDarknessEffect(float darknessAlpha)
        {
            var screenWidth = Screen.width;
            var screenHeight = Screen.height;

            myDarknessObject = BaseObjectClass.build("darkness", true);

            Vector3 darknessPlaneBounds = GameContext.MainCamera.ScreenToWorldPoint(new Vector3(screenWidth, screenHeight));

            MeshUtils.createPlaneMesh(myDarknessObject, darknessPlaneBounds.x, darknessPlaneBounds.y);

            MeshRenderer meshRenderer = myDarknessObject.GetComponent<MeshRenderer>();
            if (meshRenderer.sharedMaterial != null) {
                MaterialUtils.freeMaterial(meshRenderer.sharedMaterial);
            }

            meshRenderer.sharedMaterial = MaterialUtils.allocMaterial("FogShaderMaterial", MaterialUtils.shaderHSBA);
            ResourceHandle<Texture> blackPixel = GameContext.resourceManager.Load<Texture>(SystemStrings.str_blackPixelPath);
            meshRenderer.sharedMaterial.SetTexture(MaterialUtils._MainTex, blackPixel.Asset());
            meshRenderer.sharedMaterial.SetVector(MaterialUtils._HSLAAdjust, new Vector4(0, 0, 0, darknessAlpha));

            myDarknessObject.TransformDataComponent.SetLocalPosition(true);
            
            addChild(myDarknessObject);
            myDarknessObject.transform.localPosition = new Vector3(0, 0, -150);
        }
        
        /// <summary>
        /// Schedules one strike after a delay from randomNormal(20000, 30000). Each strike plays a
        /// sound and reuses a single lazily created lightning effect at a random x in -6..6 and y =
        /// 9. A full-screen flash and the next strike follow only while the rain object is alive,
        /// so the chain ends when the weather object dies.
        /// </summary>
        private void createLightningEffectJob(ParticlesObject rain)
        {
            lightningJob = GameContext.gameplayProcessor.Schedule(
                NIMathUtils.randomNormal(20000, 30000),
                () =>
                {
                    GameContext.audioManager.PlaySound(Str.create("lighting"), false);

                    if (myAutoLightning == null)
                    {
                        myAutoLightning = ParticlesEffects.autoLightning(Str.create("partsnow"),
                            Str.create("idle0"));
                        addChild(myAutoLightning);
                    }
                    
                    // A nonzero angle overwrites this rotation. Example: -30 gives (-120, 90, 90)
                    // and 30 gives (-120, 270, 270).
                    myAutoLightning.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
                    myAutoLightning.transform.localPosition = new Vector3(NIMathUtils.randomNormal(-6, 6), 9, -150);

                    float angle = NIMathUtils.randomNormal(-45, 45);

                    if (angle < 0)
                    {
                        myAutoLightning.transform.eulerAngles = new Vector3(-90 + angle, 90, 90);
                    }
                    else if (angle > 0)
                    {
                        myAutoLightning.transform.eulerAngles = new Vector3(-90 - angle, 270, 270);
                    }

                    myAutoLightning.play();

                    if (rain.isAlive())
                    {
                        pixelEffect(rain.getEntity());
                        createLightningEffectJob(rain);
                    }
                },
                "lightning"
            );
        }

        /**
         * Lightness effect, creates 7 chaining tweens
         */
        private void pixelEffect(Entity entity)
        {
            // The two overlays are added to the level UI window. Both are scaled 2560 by 1080 and
            // placed at 12.8 by 5.4, which is half the scale divided by 100.
            LevelUIBase ui = GameContext.GetBootManager().getLevelMainUIWindow();
            var blackscreen = AnimatorRegistry.createFromJson<MeshAnimator>(str_blackPixelPath);
            ui.addChild(blackscreen);
            
            blackscreen.setSequence(0, SequenceSwitchType.Normal);
            blackscreen.TransformDataComponent.SetScale(2560, 1080);
            blackscreen.TransformDataComponent.SetPositionXY(2560f / 200, 1080f / 200);
            blackscreen.TransformDataComponent.ApplyChanges();

            var whitescreen = AnimatorRegistry.createFromJson<MeshAnimator>(str_whitePixelPath);
            ui.addChild(whitescreen);

            whitescreen.setSequence(0, SequenceSwitchType.Normal);
            whitescreen.TransformDataComponent.SetScale(2560, 1080);
            whitescreen.TransformDataComponent.SetPositionXY(2560f / 200, 1080f / 200);
            whitescreen.TransformDataComponent.ApplyChanges();

            // The black overlay starts opaque with SrcColor/SrcAlpha blending, and the white
            // overlay starts transparent.
            blackscreen.setAlpha(1);
            blackscreen.isBlending = true;
            blackscreen.SrcMode = (int)UnityEngine.Rendering.BlendMode.SrcColor;
            blackscreen.DstMode = (int)UnityEngine.Rendering.BlendMode.SrcAlpha;
            blackscreen.updateShader();
            
            whitescreen.setAlpha(0);
            whitescreen.isBlending = true;
            whitescreen.updateShader();

            //1
            ITween white1 = createLightnessTween(1f/4, 0.15f, 0, whitescreen);
            
            //2
            ITween black5 = createLightnessTween(1f/ 16, 1, 0.8f+0.08f, blackscreen);
            
            //3
            ITween black6 = createLightnessTween(1f/ 23, 0.8f+0.08f, 1, blackscreen);

            //4
            ITween white3 = createLightnessTween(0.18f / 1.15f, 0, 0.18f, whitescreen);
            
            //5
            ITween white5 = createLightnessTween(1f/ 11.2f, 0.18f, 0, whitescreen);
            
            //6
            ITween black7 = createLightnessTween(9f/ 56, 1, 0.8f-0.04f, blackscreen);
            
            //7
            ITween black8 = createLightnessTween(1f/5, 0.8f-0.04f, 1, blackscreen);

            // Steps in order: the white overlay fades from 0.15 to 0 and the black one dips to
            // 0.88 and back. The white one then rises to 0.18 and falls, and the black one dips to
            // 0.76 and back. The durations add up to about 0.96.
            TweenChain chain = new TweenChain();
            chain.addTween(white1);
            chain.addTween(black5);
            chain.addTween(black6);
            chain.addTween(white3);
            chain.addTween(white5);
            chain.addTween(black7);
            chain.addTween(black8);

            // The chain is recorded in the rain entity's TweenRegistry under "lightning" and
            // started through TweenEngine.
            entity.getComponent<TweenRegistry>(TweenRegistry.index).AddTween(Str.create("lightning"), chain);
            TweenEngine.addTween(chain);
            
            // The overlays are destroyed when the chain finishes.
            chain.setTweenCompletedDelegate(() =>
            {
                blackscreen.destroy();
                whitescreen.destroy();
            });
        }

        /// <summary>
        /// Each bounce-eased step sets the object's alpha and refreshes its shader.
        /// </summary>
        private ITween createLightnessTween(float duration, float startValue, float finishValue, BaseObject bo)
        {
            return  new Tween(duration, startValue, finishValue, EaseBounce.easeInOut,
                value =>
                {
                    bo.setAlpha(value);
                    bo.updateShader();
                });
        }

        /// <summary>
        /// Writes the tween value into the third component of the main camera's HsbaEffect
        /// adjustment, keeps the others, and refreshes the camera shader.
        /// </summary>
        private ITween createCameraLightnessTween(float duration, float startValue, float finishValue)
        {
            return  new Tween(duration, startValue, finishValue, EaseBounce.easeInOut,
                value =>
                {
                    HsbaEffect shaderHSLA = PositionUtils.getComponent<HsbaEffect>(GameContext.MainCamera);
                    Vector4 hsla = shaderHSLA._HSLAAdjust;
                    shaderHSLA._HSLAAdjust = new Vector4(hsla.x, hsla.y, value, hsla.w);
                    shaderHSLA.updateCameraShader();
                });
        }

        protected void prepareStructure()
        {
            // Uses the same z placement as setScaleForZ and resets x and y to zero.
            TransformDataComponent.SetPosition(new Vector3(0, 0, -1 * myScaleForZ));
        }

        /// <summary>
        /// The static level scale is reset to 1, firing its event, even in editor mode. The
        /// difficulty update and level UI creation are skipped in the editor.
        /// </summary>
        public virtual void onPreLoaded()
        {
            levelScale = 1;

            if (GameContext.EditorMode)
            {
                return;
            }
            
            GameContext.userProfile.updateCurrentDifficulty();
            createLevelUI();
        }

        public virtual void onLoaded()
        {
            // The listener is registered in editor mode too, but returns early there. It opens the
            // pause menu only for a pause caused by lost focus or an application pause, on an
            // unfinished level with no active tutorial that is ready to start.
            listenEvents<GameplayPauseEvent>(evt =>
            {
                if (GameContext.EditorMode)
                {
                    return;
                }

                if (TimeManager.PauseByApplicationFocus || TimeManager.PauseByApplicationPause)
                {
                    if (!isCompleted() && !TutorialManager.isTutorialActive() && isReadyToStart() && openPauseOnFocusLost)
                    {
                        GameContext.GetBootManager().openPauseMenu();
                    }
                }
            });

            if (GameContext.EditorMode)
            {
                return;
            }
            
            loadBoosters();
        }

        protected virtual void createLevelUI()
        {
        }

        /// <summary>
        /// Takes start variables whose names contain "booster." and have non-null values. Each one
        /// is inserted before the first entry with a strictly larger time, so equal times keep
        /// their load order. Example: times [5, 10] with 7 give [5, 7, 10], and with 10 give [5,
        /// 10, 10].
        /// </summary>
        private void loadBoosters()
        {
            if (startValues != null)
            {
                List<Variable> vars = startValues.getVariablesList();
                for (int i = 0; i < vars.Count; i++)
                {
                    Str name = vars[i].getName();
                    if (name.String.Contains("booster."))
                    {
                        object value = vars[i].getValue();
                        if (value != null)
                        {
                            BoosterTimePair btp = default(BoosterTimePair);
                            btp.boosterName = name;
                            btp.timeToEnable = TypeConvert.asFloat(value);

                            for (int j = 0; j <= myBoosterNamesAndTimes.Count; j++)
                            {
                                if (j == myBoosterNamesAndTimes.Count)
                                {
                                    myBoosterNamesAndTimes.Add(btp);
                                    break;
                                }

                                if (btp.timeToEnable < myBoosterNamesAndTimes[j].timeToEnable)
                                {
                                    myBoosterNamesAndTimes.Insert(j, btp);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        public void setStartValue(Str key, IComparable value)
        {
            if (myStartValues == null)
            {
                // The three-star time is truncated to int when the empty data is created, so
                // 1500.7 becomes 1500.
                myStartValues = new LevelData((int) myLevel3StarsTimeInMilliseconds);
            }

            myStartValues.addVariable(new Variable(key, value));
        }

        public object getStartValue(Str key)
        {
            if (myStartValues == null)
            {
                // A read also creates empty start values when none exist, so start values are
                // never null after this call.
                myStartValues = new LevelData((int) myLevel3StarsTimeInMilliseconds);
            }

            return myStartValues.getVariableValue(key);
        }

        public static LevelObject getLevelObject()
        {
            return levelObject;
        }

        /// <summary>
        /// Builds a zero-padded file name, so 7 checks "level008". If that file does not exist in
        /// the common data, the result wraps to 1.
        /// </summary>
        public static int getNextLevelNumber(int levelNum)
        {
            levelNum++;
            Str serializerStr = Str.create("Data/Levels/level" + levelNum.ToString("D3"));
            bool hasLevel = JsonSerializer.exists(JsonSerializer.str_Common.String, serializerStr.String);
            if (!hasLevel)
            {
                levelNum = 1;
            }

            return levelNum;
        }

        /// <summary>
        /// Returns levelNum - 1 when that level file exists. Otherwise it counts upward from 1 to
        /// the first missing file and returns the last existing one. With levels 1..12, input 1
        /// returns 12, and without level001 the result is 0.
        /// </summary>
        public static int getPrevLevelNumber(int levelNum)
        {
            levelNum--;
            bool hasLevel = JsonSerializer.exists(JsonSerializer.str_Common.String, "Data/Levels/level" + levelNum.ToString("D3"));
            if (hasLevel)
            {
                return levelNum;
            }

            levelNum = 1;
            while (JsonSerializer.exists(JsonSerializer.str_Common.String, "Data/Levels/level" + levelNum.ToString("D3")))
            {
                levelNum++;
            }

            levelNum--;
            return levelNum;
        }

        public static bool magnet
        {
            get => myMagnet;
            set
            {
                myMagnet = value;
                GameContext.eventRouter.fireEvent(myMagnetChangedEvent);
            }
        }

        public static float levelScale
        {
            get
            {
                return myLevelScale;
            }
            set
            {
                myLevelScale = value;
                GameContext.eventRouter.fireEvent(myLevelScaleChangedEvent);
            }
        }
        
        /// <summary>
        /// Replaces the static current level and names its GameObject "LevelObjects".
        /// </summary>
        public static LevelObject createLevelObject(Type levelObjectType)
        {
            levelObject = startObjectCreation<LevelObject>(levelObjectType);
            levelObject.name = "LevelObjects";
            return levelObject;
        }
        
        public static readonly LevelObject.EnableTerrainColliderEvent myEnableTerrainColliderEvent = new LevelObject.EnableTerrainColliderEvent();
        private static readonly MagnetChangedEvent myMagnetChangedEvent = new MagnetChangedEvent();
        private static readonly LevelScaleChangedEvent myLevelScaleChangedEvent = new LevelScaleChangedEvent();
        /// <summary>
        /// Cache of parsed level files keyed by path, filled by loadFromFile and trimmed by
        /// addJsonToLoadedLevels.
        /// </summary>
        private static KeyedRegistry<Str, JsonSerializer> loadedLevels = new KeyedRegistry<Str, JsonSerializer>(false);

        /// <summary>
        /// Skipped in editor mode. Strings and start values are fetched by level number, and start
        /// values are applied at once.
        /// </summary>
        public void loadLevelParameters()
        {
            if (GameContext.EditorMode)
            {
                return;
            }

            DataModel model = GameContext.GetBootManager().getGameDataModel();
            myLevelStrings = model.getLevelStrings(myLevelNum);
            myStartValues = model.getLevelData(myLevelNum);
            applyStartValues();
            // Defaults to 60 seconds when the level has no data. Example: 90 seconds gives 90000
            // in the logic variable, while the stored three-star time is 90000 times
            // ThreeStarsLevelTimeMul, so the two differ when that multiplier is not 1.
            int levelTime = 60;
            if (myStartValues != null)
            {
                levelTime = myStartValues.ThreeStarsLevelTime;
            }

            int levelTimeInMilliseconds = levelTime * 1000;

            GameContext.logicManager.getVariable(LogicHelper.str_3stars_level_time).setValue(levelTimeInMilliseconds);
            myLevel3StarsTimeInMilliseconds = TypeConvert.asFloat(levelTimeInMilliseconds);
            myLevel3StarsTimeInMilliseconds *= ConfigConstants.ThreeStarsLevelTimeMul();
        }

        public List<BoosterTimePair> getBoosterNamesAndTimes()
        {
            return myBoosterNamesAndTimes;
        }

        /// <summary>
        /// Matches by reference, so the name must be the same Str instance stored by loadBoosters.
        /// An equal-text string that is a different instance gives -1.
        /// </summary>
        public int getBoosterIndex(Str boosterName)
        {
            for (int i = 0; i < myBoosterNamesAndTimes.Count; i++)
            {
                if (object.ReferenceEquals(myBoosterNamesAndTimes[i].boosterName, boosterName))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Overridable; the base reports 0 for every booster.
        /// </summary>
        public virtual int getBoosterDurationInMilliseconds(Str boosterName)
        {
            return 0;
        }

        /// <summary>
        /// Only the first call saves the scale, so repeated resets keep the original value.
        /// </summary>
        public void temporaryResetLevelScale()
        {
            if (!isLevelScalePreserved)
            {
                preservedLevelScale = transform.localScale;
                transform.localScale = Vector3.one;
                isLevelScalePreserved = true;
            }
        }

        public void restoreLevelScaleAfterTemporaryReset()
        {
            if (isLevelScalePreserved)
            {
                transform.localScale = preservedLevelScale;
                isLevelScalePreserved = false;
            }
        }

        /// <summary>
        /// A cache hit reuses the parsed serializer for that path. A miss parses the common text
        /// file and caches it. Either way the object is rebuilt and onObjectCreated runs, which
        /// sets the large temporary scroll bounds.
        /// </summary>
        public override void loadFromFile(Str path)
        {
            myPath = path;
            JsonSerializer serializer = loadedLevels.get(myPath);
            if (serializer == null)
            {
                serializer = JsonSerializer.createFromCommonTextFile(path);
                addJsonToLoadedLevels(myPath, serializer);
            }

            unSerialize(serializer);
            onObjectCreated();
        }

        /// <summary>
        /// Drops the cached copy of a level file, so that the next load reads the file again.
        /// </summary>
        public static void removeLoadedLevel(Str path)
        {
            loadedLevels.remove(path);
        }

        /// <summary>
        /// Keeps at most ten entries by removing whichever key the registry reports at index 1, not
        /// index 0, until the size is ten. Example: an eleventh entry causes one removal.
        /// </summary>
        private void addJsonToLoadedLevels(Str path, JsonSerializer json)
        {
            loadedLevels.put(path, json);
            while (loadedLevels.size() > 10)
            {
                loadedLevels.remove(loadedLevels.getKeyByIndex(1));
            }
        }
    }
}
