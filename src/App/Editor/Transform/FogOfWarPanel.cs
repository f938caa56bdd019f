/*
 * Editor panel for painting fog-of-war layers on an entity's MeshAnimator. BindEntity resets the
 * panel, takes the animator and renderer holder, and builds one FowLayerComponent row for each FOW
 * layer the animator already has, so rows and animator layers share indices. With the brush
 * checkbox on, onUpdateEvent moves a circle brush with the mouse and Paint writes per-vertex
 * values into the current layer: 0 reveals and 1 covers. GetPanelHeight then turns those values
 * into the mesh's vertex colors. Brush mode also sets WindowManager.SuppressEvents, which
 * SelectionManager checks before firing selection events.
 */
using System.Collections.Generic;
using Events;
using ni.events;
using ni.ui;
using ni.ui.controls;
using ni.utils.str;

namespace App.Editor.Transform
{
  using System;
  using UnityEngine;
  using App;
  using App.Coloring;
  using Animation2;
  using Components;
  using ni.animation;
  using ni.animation.mesh;
  using ni.game.based;
  using ni.game.based.ui;
  using ni.ui.controls;
  using ni.utils.draw;
  using Entity = Core.Entity;

  public class FogOfWarPanel : FoldableComponent
  {
    /// <summary>
    /// One row per animator FOW layer; position i in this list is used as animator layer index i by
    /// GetPanelHeight, Paint and RemoveLayer.
    /// </summary>
    private readonly List<FowLayerComponent> myFOWLayerComponents = new List<FowLayerComponent>();
    
    private static readonly Str strEditorFOWComponentPanelPath = Str.create("Data/Windows/EditorFOWComponentPanel");
    /// <summary>
    /// Row color by creation order: the Nth layer added gets fowColors[N], and from the eighth
    /// layer on AddLayer falls back to white.
    /// </summary>
    private static readonly Color[] fowColors = new[]
    {
      Color.black,
      Color.blue,
      Color.cyan,
      Color.green,
      Color.magenta,
      Color.red,
      Color.yellow
    };

    private const float componentHeight = 0.42f;

    /// <summary>
    /// Local y of the next row; starts at 0 and drops by componentHeight per row, so rows stack
    /// downward at 0, -0.42, -0.84 and so on.
    /// </summary>
    private float currentOffset = 0f;

    private CheckboxControl myEnableFOWCheckbox;

    private CheckboxControl mySeeAllFOWCheckbox;

    private CheckboxControl myBorderCheckbox;

    private CheckboxControl myShowFinalCheckbox;

    private CheckboxControl myBrushCheckbox;

    private NISpinControl myBrushSizeSpinControl;

    private NISpinControl myBorderSizeSpinControl;

    private RendererHolder myCurrentRendererHolder;

    private MeshAnimator myMeshAnimator;

    private ButtonControl myAddFOWLayerButton;

    private NIContainer myFOWLayerContainer;

    /// <summary>
    /// Index of the layer being painted; it must stay valid for both myFOWLayerComponents and the
    /// animator's FOW layers.
    /// </summary>
    private int myCurrentLayer;

    /// <summary>
    /// Static, so one brush object is shared by all panel instances; CreateBrush destroys the
    /// previous one before building another.
    /// </summary>
    private static BaseObject myBrush;

    private const string str_MouseScrollWheel = "Mouse ScrollWheel";

    public override void onObjectCreated()
    {
      myComponentPanelName = "FOWComponent";

      registerForUpdates();
      // The layout is loaded and attached before the deep name lookups below, which can only find
      // controls that exist in the loaded layout.
      myPanel = GameContext.windowManager.createAsControl<UIWindowBaseObject>(myComponentPanelName);
      myPanel.loadFromFile(strEditorFOWComponentPanelPath);
      addChild(myPanel);

      base.onObjectCreated();
      myBrushSizeSpinControl = findChildByNameAndTypeDeep<NISpinControl>("BrushSizeSpinControl");
      myBorderSizeSpinControl = findChildByNameAndTypeDeep<NISpinControl>("BorderSizeSpinControl");

      myEnableFOWCheckbox = findChildByNameAndTypeDeep<CheckboxControl>("EnableFOWCheckbox");
      mySeeAllFOWCheckbox = findChildByNameAndTypeDeep<CheckboxControl>("SeeAllFOWCheckbox");
      myBorderCheckbox = findChildByNameAndTypeDeep<CheckboxControl>("BorderCheckbox");
      myShowFinalCheckbox = findChildByNameAndTypeDeep<CheckboxControl>("showFinalCheckbox");
      myBrushCheckbox = findChildByNameAndTypeDeep<CheckboxControl>("BrushCheckbox");

      myAddFOWLayerButton = findChildByNameAndTypeDeep<ButtonControl>("AddFOWLayerButton");
      myFOWLayerContainer = findChildByNameAndTypeDeep<NIContainer>("LayerContainer");

      myBrushSizeSpinControl.setOnValueChangeDelegate(OnBrushSizeChanged);
      myBorderSizeSpinControl.setOnValueChangeDelegate(OnBorderSizeChanged);
      myEnableFOWCheckbox.addListener(OnEnableFowPressed);
      mySeeAllFOWCheckbox.addListener(OnSeeAllPressed);
      myBorderCheckbox.addListener(OnBorderPressed);
      myShowFinalCheckbox.addListener(OnShowFinalPressed);
      myBrushCheckbox.addListener(OnBrushPressed);
      myAddFOWLayerButton.addListener(OnAddLayerPressed);
    }

    /// <summary>
    /// Applies the brush checkbox state. A bound animator outside FOW mode forces the checkbox off.
    /// Turning the brush on builds it, suppresses window events and shows every layer. Turning it
    /// off restores events and the saved layer visibility, then destroys the brush.
    /// </summary>
    private void UpdateBrushMode()
    {
      if (myMeshAnimator != null && myMeshAnimator.getMode() != MeshAnimator.Mode.FOW)
      {
        myBrushCheckbox.setChecked(false);
        return;
      }

      if (myBrushCheckbox.isChecked())
      {
        CreateBrush((int) myBrushSizeSpinControl.getValue());

        // While painting, SuppressEvents stops SelectionManager from firing SelectionChangedEvent.
        WindowManager.SuppressEvents = true;
        LayerManager.ShowAllLayers();
      }
      else
      {
        WindowManager.SuppressEvents = false;
        LayerManager.LoadLayerStates();

        if (myBrush != null)
        {
          myBrush.destroy();
          myBrush = null;
        }
      }
    }

    /// <summary>
    /// Builds the brush as two circles: inner radius size/10 and outer radius (size + border)/10.
    /// Size 10 with border 5 gives 1.0 and 1.5, the same radii Paint uses for full reveal and
    /// falloff.
    /// </summary>
    private void CreateBrush(int size)
    {
      if (myBrush != null)
        myBrush.destroy();

      myBrush = BaseObjectClass.build("Brush");

      var innerCircle = DrawUtils.createCircle(size / 10f, 0.01f);
      innerCircle.transform.SetParent(myBrush.transform);

      // The outer circle is parented to the inner one, so the -90 degree X rotation applied to the
      // inner circle below also carries it.
      DrawUtils.createCircle(((size + myBorderSizeSpinControl.getValue())) / 10f, 0.01f).transform.SetParent(innerCircle.transform);
      innerCircle.transform.localRotation = Quaternion.Euler(-90, 0, 0);
    }

    /// <summary>
    /// Rebuilds the mesh vertex colors from the FOW layers and pushes them to colors32. The buffer
    /// starts as opaque black on each call. A layer value v below 1 becomes alpha v*255, so 0 is
    /// fully transparent and 1 leaves the black cover. Requires a bound animator, a row for every
    /// animator layer and a valid myCurrentLayer.
    /// </summary>
    public void GetPanelHeight()
    {
      var colors = myMeshAnimator.getFOWColorsBuffer();

      for (var i = 0; i < colors.Length; i++)
        colors[i] = Color.black;

      // Final view: each layer whose eye toggle is unchecked lowers a vertex's alpha to the
      // smallest value among them. Values 0.5 and 0.2 take alpha from 255 to 127 and then to 51.
      if (myShowFinalCheckbox.isChecked())
      {
        var layersCount = myMeshAnimator.getFOWColorLayersCount();
        for (var i = 0; i < layersCount; i++)
        {
          if (myFOWLayerComponents[i].IsEyeChecked()) continue;
          var layer = myMeshAnimator.getFOWColorLayer(i);

          for (var j = 0; j < layer.Length; j++)
          {
            var value = layer[j];
            if (colors[j].a > value * 255f)
              colors[j].a = (byte)(value * 255);
          }
        }
      }
      else
      {
        // Edit view: the current layer is drawn in black unless see-all is on and its eye toggle
        // is unchecked, in which case it uses its own row color.
        var layerColor = Color.black;

        if (mySeeAllFOWCheckbox.isChecked())
        {
          var layersCount = myMeshAnimator.getFOWColorLayersCount();

          // Other layers are drawn first in index order, with later ones overwriting earlier ones.
          // The current layer is drawn afterward and ends on top.
          for (var i = 0; i < layersCount; i++)
          {
            if (i == myCurrentLayer) continue;
            if (myFOWLayerComponents[i].IsEyeChecked()) continue;
            var layer = myMeshAnimator.getFOWColorLayer(i);

            for (var j = 0; j < layer.Length; j++)
            {
              var value = layer[j];
              if (value < 1)
              {
                colors[j] = myFOWLayerComponents[i].GetColor();
                colors[j].a = (byte)(value * 255);
              }
            }
          }

          if (!myFOWLayerComponents[myCurrentLayer].IsEyeChecked())
            layerColor = myFOWLayerComponents[myCurrentLayer].GetColor();
        }

        // Vertices where the current layer is 1 keep whatever the earlier passes wrote.
        if (!myFOWLayerComponents[myCurrentLayer].IsEyeChecked())
        {
          var currentLayer = myMeshAnimator.getFOWColorLayer(myCurrentLayer);
          for (var i = 0; i < currentLayer.Length; i++)
          {
            var value = currentLayer[i];
            if (value < 1)
            {
              colors[i] = layerColor;
              colors[i].a = (byte)(value * 255);
            }
          }
        }
      }

      myMeshAnimator.getMesh().colors32 = colors;
    }

    /// <summary>
    /// Picks the palette color from the current row count. For example, with two rows the new layer
    /// gets cyan.
    /// </summary>
    private void AddLayer(bool existing)
    {
      var count = myFOWLayerComponents.Count;
      var color = Color.white;

      if (count < fowColors.Length)
        color = fowColors[count];

      AddLayer(color, existing);
    }

    /// <summary>
    /// Appends a row, makes it current and places it at currentOffset. existing is true when the
    /// animator already has this layer, as when BindEntity rebuilds rows. Otherwise the animator
    /// gets a new layer and the colors are recomputed.
    /// </summary>
    private void AddLayer(Color color, bool existing)
    {
      // The new row's index equals the count before Add, so it becomes current.
      myCurrentLayer = myFOWLayerComponents.Count;
      var layerComponent = FowLayerComponent.Create(myFOWLayerComponents.Count, color, this);
      myFOWLayerComponents.Add(layerComponent);
      myFOWLayerContainer.addChild(layerComponent, new Vector3(0f, currentOffset, 0f));
      currentOffset -= componentHeight;

      if (!existing)
      {
        myMeshAnimator.addFOWLayer();

        GetPanelHeight();
      }
    }

    /// <summary>
    /// Per-frame brush handling, skipped unless the brush is on, the mouse is not locked by UI and
    /// the animator is accessible for events.
    /// </summary>
    protected override void onUpdateEvent()
    {
      base.onUpdateEvent();

      if (!myBrushCheckbox.isChecked() || GameContext.windowManager.isMouseLockedByUI() || !GameContext.windowManager.isWindowAccessibleForEvents(myMeshAnimator))
        return;

      // Scrolling up shrinks the brush by 1, down to a floor of 1; scrolling down grows it by 1,
      // up to 999.
      var scroll = Input.GetAxis(str_MouseScrollWheel);
      if (scroll > 0f)
      {
        var smallerSize = (int) myBrushSizeSpinControl.getValue() - 1;
        if (smallerSize < 1)
          smallerSize = 1;
        myBrushSizeSpinControl.setValue(smallerSize, true);
      }
      else if (scroll < 0f)
      {
        var biggerSize = (int) myBrushSizeSpinControl.getValue() + 1;
        if (biggerSize > 999)
          biggerSize = 999;
        myBrushSizeSpinControl.setValue(biggerSize, true);
      }

      // The brush follows the mouse in world x and y but keeps its own z.
      var mousePoint = WindowManager.getMousePoint();
      mousePoint = GameContext.MainCamera.ScreenToWorldPoint(mousePoint);
      myBrush.transform.position = new Vector3(mousePoint.x, mousePoint.y, myBrush.transform.position.z);
      // A row whose eye toggle is checked is never painted. The left button with nothing dragged
      // reveals and returns, so one frame never also covers; the right button covers.
      if (!myFOWLayerComponents[myCurrentLayer].IsEyeChecked())
      {
        if (GameContext.windowManager.DraggedObject == null && GameContext.windowManager.isLBPressed())
        {
          Paint(true);
          return;
        }

        if (GameContext.windowManager.isRBPressed())
        {
          Paint(false);
        }
      }
    }

    /// <summary>
    /// Paints the current layer around the point where a ray from the mouse hits a collider. It
    /// aborts when the window manager's top collision is a different collider, so paint only lands
    /// on the collider on top.
    /// </summary>
    private void Paint(bool reveal)
    {
      RaycastHit hit;
      var ray = GameContext.MainCamera.ScreenPointToRay(WindowManager.getMousePoint());

      if (Physics.Raycast(ray, out hit))
      {
        var collider = GameContext.windowManager.getTopCollision().collider;
        if (collider != null && collider != hit.collider)
          return;

        var layer = myMeshAnimator.getFOWColorLayer(myCurrentLayer);
        var meshTransform = myMeshAnimator.transform;

        // Radii in world units: brush size 10 and border 5 give inner 1.0, outer 1.5 and border
        // width 0.5.
        var innerRadius = myBrushSizeSpinControl.getValue() / 10;

        var outerRadius = (myBrushSizeSpinControl.getValue() + myBorderSizeSpinControl.getValue()) / 10;
        var borderWidth = outerRadius - innerRadius;
        var outerRadiusSqr = outerRadius * outerRadius;
        var vertices = myMeshAnimator.getMesh().vertices;

        for (var v = 0; v < vertices.Length; v++)
        {
          // Vertices are compared in world space, and only those within the outer radius change.
          var offset = meshTransform.TransformPoint(vertices[v]) - hit.point;

          if (!(offset.sqrMagnitude < outerRadiusSqr)) continue;
          var value = layer[v];

          // Reveal sets values inside the inner radius to 0. In the border the value ramps up
          // linearly and can only go down. At distance 1.25 with the radii above, 0.25/0.5 = 0.5
          // is kept only if the vertex was above 0.5.
          if (reveal)
          {
            float distance = offset.magnitude;

            if (distance < innerRadius)
            {
              value = 0f;
            }
            else
            {
              var fromInner = distance - innerRadius;
              value = Mathf.Min(value, fromInner / borderWidth);
            }
          }
          else
          {
            // Cover sets every vertex within the outer radius back to 1, with no falloff.
            value = 1f;
          }

          layer[v] = value;
        }

        // Colors are rebuilt once, after all vertices are written.
        GetPanelHeight();
      }
    }

    /// <summary>
    /// Clears per-entity state: the row offset, the renderer holder and all rows. It also lifts any
    /// event suppression that brush mode left on.
    /// </summary>
    public override void reset()
    {
      base.reset();

      currentOffset = 0;
      myCurrentRendererHolder = null;

      for (var i = 0; i < myFOWLayerComponents.Count; i++)
      {
        myFOWLayerComponents[i].destroy();
      }

      myFOWLayerComponents.Clear();

      WindowManager.SuppressEvents = false;
    }

    /// <summary>
    /// Returns false without an animator component. It also returns false without a renderer
    /// component, transform, transform base object or renderer holder, and in that case
    /// myMeshAnimator is already set. Returns true early when base.ApplyFoldState() reports true,
    /// leaving the controls untouched. Otherwise it loads the saved brush sizes (defaults 10 and
    /// 5), resets the checkboxes and rebuilds rows for an animator already in FOW mode.
    /// </summary>
    public bool BindEntity(Entity entity)
    {
      reset();

      var animatorComponent = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
      if (animatorComponent == null)
        return false;

      myMeshAnimator = animatorComponent.GetMeshAnimator();

      var rendererComponent = entity.getComponent<RendererComponent>(RendererComponent.index);
      var entityTransform = entity.getComponent<EntityTransform>(EntityTransform.index);

      if (rendererComponent == null || entityTransform == null || entityTransform.GetBaseObject() == null || rendererComponent.baseObject.rendererHolder == null)
        return false;

      myCurrentRendererHolder = rendererComponent.baseObject.rendererHolder;

      if (base.ApplyFoldState())
        return true;

      myBrushSizeSpinControl.setValue(LevelEditorConfig.GetInt("FOWBrushSize", 10), false);
      myBorderSizeSpinControl.setValue(LevelEditorConfig.GetInt("FOWBorderSize", 5), false);

      myEnableFOWCheckbox.setChecked(myMeshAnimator.getMode() == MeshAnimator.Mode.FOW);
      myBrushCheckbox.setChecked(false);
      mySeeAllFOWCheckbox.setChecked(true);
      myBorderCheckbox.setChecked(false);
      myShowFinalCheckbox.setChecked(false);

      if (myMeshAnimator.getMode() == MeshAnimator.Mode.FOW)
      {
        var layersCount = myMeshAnimator.getFOWColorLayersCount();

        // Each AddLayer(true) makes its row current, so after the loop the last layer is selected.
        for (var i = 0; i < layersCount; i++)
        {
          AddLayer(true);
        }

        GetPanelHeight();
      }

      return true;
    }

    /// <summary>
    /// Removes the row and animator layer at index, renumbers the remaining rows and makes layer 0
    /// current. Colors are rebuilt only if a row remains, because GetPanelHeight indexes the
    /// current row.
    /// </summary>
    public void RemoveLayer(int index)
    {
      myFOWLayerComponents[index].destroy();
      myFOWLayerComponents.RemoveAt(index);
      RelayoutLayers();
      myMeshAnimator.removeFOWLayer(index);
      myCurrentLayer = 0;
      if (myFOWLayerComponents.Count > 0)
        GetPanelHeight();
    }

    /// <summary>
    /// Checks one row, makes it current and switches the brush on. UpdateBrushMode then builds the
    /// brush unless the animator is out of FOW mode.
    /// </summary>
    public void SelectLayer(int index)
    {
      for (var i = 0; i < myFOWLayerComponents.Count; i++)
      {
        myFOWLayerComponents[i].UncheckLayer();
      }

      myFOWLayerComponents[index].CheckLayer();
      myCurrentLayer = index;
      myBrushCheckbox.setChecked(true);

      UpdateBrushMode();
      GetPanelHeight();
    }

    /// <summary>
    /// The index is not used; any color change triggers a full recompute.
    /// </summary>
    public void updateLayerColor(int myIndex)
    {
      GetPanelHeight();
    }

    /// <summary>
    /// Restacks rows from y 0 and reassigns indices, so each row's index again equals its list
    /// position after a removal.
    /// </summary>
    private void RelayoutLayers()
    {
      currentOffset = 0;
      for (var i = 0; i < myFOWLayerComponents.Count; i++)
      {
        myFOWLayerComponents[i].transform.localPosition = new Vector3(0f, currentOffset, 0f);
        myFOWLayerComponents[i].SetIndex(i);
        currentOffset -= componentHeight;
      }
    }

    /// <summary>
    /// The size is saved to LevelEditorConfig even when no animator is bound. The brush is rebuilt
    /// only in FOW mode with a renderer holder.
    /// </summary>
    private void OnBrushSizeChanged(float value)
    {
      LevelEditorConfig.SetInt("FOWBrushSize", (int) value, true);
      if (myMeshAnimator == null || myMeshAnimator.getMode() != MeshAnimator.Mode.FOW || myCurrentRendererHolder == null)
        return;

      CreateBrush((int) myBrushSizeSpinControl.getValue());
    }

    /// <summary>
    /// Saves the border size and, in FOW mode, rebuilds the brush so its outer circle uses the new
    /// border.
    /// </summary>
    private void OnBorderSizeChanged(float value)
    {
      LevelEditorConfig.SetInt("FOWBorderSize", (int) value, true);
      if (myMeshAnimator == null || myMeshAnimator.getMode() != MeshAnimator.Mode.FOW)
        return;

      CreateBrush((int) myBrushSizeSpinControl.getValue());
    }

    private void OnEnableFowPressed(ButtonBaseControl button)
    {
      if (myMeshAnimator.getMode() == MeshAnimator.Mode.FOW)
      {
        Debug.LogError("Reverse from FOW does not implemented yet");
        myEnableFOWCheckbox.setChecked(myMeshAnimator.getMode() == MeshAnimator.Mode.FOW);
      }
      else
      {
        // Switching to FOW mode sets up the animator's FOW data. When no rows exist, it adds a
        // first black layer, which also creates the animator layer.
        if (myEnableFOWCheckbox.isChecked())
        {
          myMeshAnimator._sys_setMode(MeshAnimator.Mode.FOW);
          myMeshAnimator._sys_setFOWInfo();

          if (myFOWLayerComponents.Count == 0)
            AddLayer(Color.black, false);
        }
      }
    }

    private void OnSeeAllPressed(ButtonBaseControl button)
    {
      if (myMeshAnimator == null || myMeshAnimator.getMode() != MeshAnimator.Mode.FOW)
        return;

      GetPanelHeight();
    }

    /// <summary>
    /// Toggles the renderer holder's debugFOW flag and refreshes the shader; does nothing outside
    /// FOW mode.
    /// </summary>
    private void OnBorderPressed(ButtonBaseControl button)
    {
      if (myMeshAnimator != null && myMeshAnimator.getMode() == MeshAnimator.Mode.FOW)
      {
        myMeshAnimator.rendererHolder.debugFOW = !myMeshAnimator.rendererHolder.debugFOW;
        myMeshAnimator.updateShader();
      }
    }

    private void OnShowFinalPressed(ButtonBaseControl button)
    {
      GetPanelHeight();
    }

    private void OnBrushPressed(ButtonBaseControl button)
    {
      UpdateBrushMode();
    }

    /// <summary>
    /// Adds a layer with the next palette color; ignored until the animator is in FOW mode.
    /// </summary>
    private void OnAddLayerPressed(ButtonBaseControl button)
    {
      if (myMeshAnimator == null || myMeshAnimator.getMode() != MeshAnimator.Mode.FOW)
        return;

      AddLayer(false);
    }
  }
}
