/*
 * Base for a level container that loads itself from JSON, keeps a list of Manuscript scripts and a
 * lazily made property list, and can scroll and zoom one chosen layer. loadFromFile and
 * loadFromDirectFile store the path, unSerialize and then call onObjectCreated, which registers
 * for updates and listens for SerializerEventOne. Scrolling works once setLayerScrollable has set
 * the layer and area size; the scroll and zoom methods use that layer. The allowed offsets come
 * from the layer scale, the area size and the CameraUtils extents. setScrollableAreaPosition
 * clamps to them and fires LayerScrolledEvent only when the position actually changes.
 */
using ni.utils.str;
using ni.ui;
using ni.utils.colliders;
using System.Collections.Generic;
using UnityEngine;
using ni.manuscript;
using System;
using ni.serialization;
using ni.events;
using System.Text;
using ni.utils.mesh;
using ni.game.spots;
using Events;
using Matrix3x2 = UnityEngine.Matrix4x4;
using ni.animation.mesh;
using ni.animation;
using ni.camera;
using Components;
using ni.utils;
using ni.utils.calc;
using ni.utils.debug;
using ni.algo.graph;
using ni.utils.math;
using Random = UnityEngine.Random;
using JsonObjectArray = System.Collections.Generic.List<ni.serialization.JsonSerializer>;
using UnityEngine.EventSystems;
using App;
using Animation2;

namespace ni.game.based
{
    /// <summary>
    /// Carries the layer that moved; setScrollableAreaPosition fires it after each real position
    /// change.
    /// </summary>
    public class LayerScrolledEvent : AbstractEvent
    {
        public BaseObject scrollableLayer;

        public LayerScrolledEvent(BaseObject scrollableLayer)
        {
            this.scrollableLayer = scrollableLayer;
        }
    }

    public abstract class SceneBaseObject : NIContainer, ILevelObject
    {
        /// <summary>
        /// Created on first access by the property accessors, or while reading when the JSON has a
        /// "properties" object.
        /// </summary>
        private VariablesList myPropertyValues;

        protected readonly List<Manuscript> myScripts = new List<Manuscript>();

        protected Str myPath;

        /// <summary>
        /// Unscaled size of the scrollable area. Both must be above zero for isScrollInitialized to
        /// report true.
        /// </summary>
        private float myScrollableAreaSizeX;
        private float myScrollableAreaSizeY;
        /// <summary>
        /// Half-range the layer position may take on each axis, recomputed from the current scale
        /// by calculateAvailableOffsets.
        /// </summary>
        private float myScrollAvailableOffsetX;
        private float myScrollAvailableOffsetY;
        /// <summary>
        /// Last clamped position applied to the layer; a screen-size change re-applies it.
        /// </summary>
        private Vector2 myLastPosition;

        protected Vector2 myPrevMousePoint;
        protected bool myWasMovingLevel;

        /// <summary>
        /// Upper limit for wheel zoom. MinScale is the lower limit and, being a public field, can
        /// be changed per instance.
        /// </summary>
        private const float MaxScale = 1f;

        public float MinScale = 0.5f;
        private const int scaleCoefficient = 2;

        private BaseObject myScrollableLayer;

        protected SceneBaseObject()
        {
            DispatchChildren = true;
        }

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            registerForUpdates();
            var listenerHolder = listenEvents<SerializerEventOne>(onChangeScreenSize);
            // The unlisten handler runs on destroy, so the screen-size subscription ends with the
            // object.
            addDestroyHandler(listenerHolder.unlisten);
            
        }

        public void addScript(Manuscript script) {
            myScripts.Add(script);
        }

        /// <summary>
        /// Serializes into a new JsonSerializer and streams it to the file as UTF-8.
        /// </summary>
        public void save(string path) {
            JsonSerializer serializer = new JsonSerializer();

            serialize(serializer);

            TextFileWriter fileStream = new TextFileWriter(path, Encoding.UTF8);
            serializer.serializeDirectlyToFile(fileStream);
        }

        public virtual void load(string path) {
            loadFromFile(Str.create(path));
        }

        public virtual void loadFromFile(Str path) {
            // The path is stored first and onObjectCreated runs last, so setup in onObjectCreated
            // sees the loaded data.
            myPath = path;
            JsonSerializer serializer = JsonSerializer.createFromCommonTextFile(path);
            unSerialize(serializer);
            onObjectCreated();
        }

        public void loadFromDirectFile(Str path) {
            myPath = path;
            // Same sequence as loadFromFile, but the JSON comes from JsonSerializer.create on the
            // raw path string instead of createFromCommonTextFile.
            JsonSerializer serializer = JsonSerializer.create(path.String,false);
            unSerialize(serializer);
            onObjectCreated();
        }

        public Str getPath() {
            return myPath;
        }

        public virtual void prepareForEditor(int xSize,int ySize){
            
        }
        
        public override void serialize(JsonSerializer serializer)
        {
            // Properties are written only if the list exists. The scripts in myScripts are not
            // written here.
            if (myPropertyValues != null)
            {
                var serProps = serializer.addObject("properties");
                myPropertyValues.serialize(serProps);
            }
        }

        protected override void _unSerializeImpl(JsonSerializer serializer)
        {
            base._unSerializeImpl(serializer);

            // Scenario scripts are appended after base reading and before the properties are
            // restored.
            unSerializeScenarios();

            var serProps = serializer.getObject("properties");
            if (serProps != null)
            {
                myPropertyValues = new VariablesList();
                myPropertyValues.unSerialize(serProps);
            }
        }

        public virtual Str getWindowName()
        {
            // The base version logs at debug level and returns an empty name, which makes
            // unSerializeScenarios load nothing.
            GameContext.GetLogger(LogLevel.debug)?.Log("Method 'getWindowName' not Overrided");
            return Str.Empty;
        }

        protected void unSerializeScenarios() {
            Str windowName = getWindowName();
            if (!Str.isNullOrEmpty(windowName)) {
                // Scenarios come from the game data model, keyed by the window name; a null result
                // adds no scripts.
                var scenarios = GameContext.GetBootManager().getGameDataModel().getLevelScenarios(windowName);
                if (scenarios != null) {
                    for (int i = 0; i < scenarios.Count; i++) {
                        JsonSerializer scenariosSerializer = scenarios[i];
                        // In debug mode with ShowComicsAndDialogs set to false, scenarios whose
                        // name starts with "dialog_" are skipped.
                        if (ConfigConstants.DebugMode() && !ni.utils.debug.DebugConfig.getBool(
                                "ShowComicsAndDialogs", true) && scenariosSerializer.getString("name", "").StartsWith("dialog_")) {
                            continue;
                        }

                        var script = ManuscriptEngine.loadScript(scenariosSerializer);
                        myScripts.Add(script);
                    }
                }
            }
        }

        public void setPropertyValue(Str key, IComparable value)
        {
            if (myPropertyValues == null)
            {
                myPropertyValues = new VariablesList();
            }
            // Creates the list on first use and adds a Variable for the key.
            myPropertyValues.addVariable(new Variable(key, value));
        }

        public object getPropertyValue(Str key)
        {
            // Even a read creates an empty list, so getProperties never returns from a null list.
            if (myPropertyValues == null)
            {
                myPropertyValues = new VariablesList();
            }
            return myPropertyValues.getVariableValue(key);
        }

        public List<Variable> getProperties()
        {
            if (myPropertyValues == null)
            {
                myPropertyValues = new VariablesList();
            }
            return myPropertyValues.getVariablesList();
        }

        protected virtual void onChangeScreenSize(SerializerEventOne evt)
        {
            // Before setLayerScrollable has set positive sizes, screen-size changes are ignored.
            if (isScrollInitialized())
            {
                setScrollableAreaPosition();
            }
        }

        protected virtual void setScrollableAreaPosition()
        {
            // Offsets are recomputed first, so the last position is re-clamped to the new camera
            // extents.
            calculateAvailableOffsets();
            setScrollableAreaPosition(myLastPosition);
        }

        protected virtual EntityTransform getTransformDataComponentForScale()
        {
            return myScrollableLayer.TransformDataComponent;
        }

        /// <summary>
        /// Zooms the layer while keeping the world point under the mouse fixed. Example: mouse at
        /// (100, 0), layer at (0, 0), scale 1 gives offset (100, 0); new scale 0.5 gives endPos
        /// (50, 0), and 50 + 100 × 0.5 puts that layer point back at 100.
        /// </summary>
        public void setScale(float scale)
        {
            var transformDataComponentForScale = getTransformDataComponentForScale();
            // Only the X scale is read, and both axes are set to the same value below.
            var previousScale = transformDataComponentForScale.GetScaleX();
            var cameraPosition = (Vector2) GameContext.MainCamera.ScreenToWorldPoint(Input.mousePosition);
            var position = transformDataComponentForScale.GetPosition2D();

            var offset = (cameraPosition - position) / previousScale;
            var endPos = new Vector2(cameraPosition.x - offset.x * scale, cameraPosition.y - offset.y * scale);

            transformDataComponentForScale.SetScale(scale, scale);
            transformDataComponentForScale.ApplyChanges();
            // Offsets are recomputed for the new scale before endPos is clamped and applied.
            calculateNewScrollAreaAndPosition(endPos);
        }

        /// <summary>
        /// Returns false for zero input, or when the mouse lies outside a rectangle of half the
        /// window width and height around the world origin. Otherwise it adds the wheel delta to
        /// the scale, clamps it to [MinScale, MaxScale] and rounds with roundXdigits at 2. Example:
        /// scale 0.6 with input -0.15 gives 0.45, which is clamped to 0.5.
        /// </summary>
        protected bool scaleByMouseWheel(float wheelInput)
        {
            if (NIMathUtils.zero(wheelInput))
            {
                return false;
            }

            var window = GameContext.windowManager.MainVisibleAppWindow;
            var mousePos = (Vector2) GameContext.MainCamera.ScreenToWorldPoint(Input.mousePosition);

            if (Mathf.Abs(mousePos.x) > window.getWindowWidth() / 2 || Mathf.Abs(mousePos.y) > window.getWindowHeight() / 2)
            {
                return false;
            }

            var endScaleRaw = getTransformDataComponentForScale().GetScaleX() + wheelInput;

            if (endScaleRaw > MaxScale)
            {
                endScaleRaw = MaxScale;
            }

            if (endScaleRaw < MinScale)
            {
                endScaleRaw = MinScale;
            }

            endScaleRaw = NIMathUtils.roundXdigits(endScaleRaw, 2);

            setScale(endScaleRaw);

            return true;
        }

        protected virtual void calculateNewScrollAreaAndPosition(Vector2 finishPosition)
        {
            calculateAvailableOffsets();
            setScrollableAreaPosition(finishPosition);
        }

        /// <summary>
        /// Must be called before any scroll or zoom, since those read myScrollableLayer. The
        /// layer's transform is set to auto-update.
        /// </summary>
        public void setLayerScrollable(BaseObject scrollableLayer, float scrollableAreaSizeX, float scrollableAreaSizeY)
        {
            myScrollableLayer = scrollableLayer;
            myScrollableLayer.TransformDataComponent.SetAutoUpdate(true);
            myScrollableAreaSizeX = scrollableAreaSizeX;
            myScrollableAreaSizeY = scrollableAreaSizeY;
            calculateAvailableOffsets();
        }

        /// <summary>
        /// Each offset is half the scaled area minus the CameraUtils extent, clamped to [0, half
        /// scaled area]. Example: width 3000, scale 1, getMaxX 960 gives 1500 − 960 = 540, so x
        /// stays in [−540, 540]. At scale 0.5, 750 − 960 is below 0, so the offset becomes 0 and
        /// there is no horizontal scroll.
        /// </summary>
        private void calculateAvailableOffsets()
        {
            var scale = myScrollableLayer.TransformDataComponent.GetScaleX();
            myScrollAvailableOffsetX =
                Mathf.Clamp((scale * myScrollableAreaSizeX / 2) - CameraUtils.getMaxX(), 0f, scale * myScrollableAreaSizeX / 2);
            myScrollAvailableOffsetY =
                Mathf.Clamp((scale * myScrollableAreaSizeY / 2) - CameraUtils.getMaxY(), 0f, scale * myScrollableAreaSizeY / 2);
        }

        public virtual void setScrollableAreaPosition(Vector2 position)
        {
            position.x = Mathf.Clamp(position.x, -myScrollAvailableOffsetX, myScrollAvailableOffsetX);
            position.y = Mathf.Clamp(position.y, -myScrollAvailableOffsetY, myScrollAvailableOffsetY);

            // When the clamped position equals the last one, the layer is not touched and no event
            // is fired.
            if (NIMathUtils.equal(position.x, myLastPosition.x) && NIMathUtils.equal(position.y, myLastPosition.y))
            {
                return;
            }

            myLastPosition = position;
            myScrollableLayer.TransformDataComponent.SetPositionXY(position.x, position.y);
            // The event fires after the layer has moved and myLastPosition is updated.
            GameContext.eventRouter.fireEvent(new LayerScrolledEvent(myScrollableLayer));
        }

        protected virtual bool isScrollInitialized()
        {
            return myScrollableAreaSizeX > 0f && myScrollableAreaSizeY > 0f;
        }
    }
}
