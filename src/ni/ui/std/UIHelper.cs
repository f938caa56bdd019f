using App;
using UnityEngine;
using UnityEngine.UI;

namespace ni.ui.std {
  /// <summary>
  /// Builds the standard Unity UI controls (the *Std classes) in code, each on a new game object
  /// of the given name with its pivot at the top-left, and places their RectTransforms. Controls
  /// are shown under the shared canvas of getOrCreateCanvas.
  /// </summary>
  public static class UIHelper {
    private static GameObject myCanvas;

    /// <summary>
    /// The screen-space canvas that code-built UI goes under. It is made on first use and again
    /// after it was destroyed.
    /// </summary>
    public static GameObject getOrCreateCanvas() {
      if(myCanvas == null) {
        myCanvas = new GameObject("Canvas");
        Canvas canvas = myCanvas.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        myCanvas.AddComponent<CanvasScaler>();
        myCanvas.AddComponent<GraphicRaycaster>();
      }
      return myCanvas;
    }

    /// <summary>
    /// Position is the pivot's offset from the anchors (anchoredPosition); size is the size beyond
    /// the anchors' span (sizeDelta), so a stretched side takes 0 for the parent's full length.
    /// </summary>
    public static void setRectTransform(RectTransform rectTransform, Vector2 position, Vector2 size) {
      rectTransform.anchoredPosition = position;
      rectTransform.sizeDelta = size;
    }

    /// <summary>
    /// Insets from the anchors, all positive inwards: offsetMin from the left and bottom,
    /// offsetMax from the right and top (Unity's offsetMax is its negation).
    /// </summary>
    public static void setRectTransformOffsets(RectTransform rectTransform, Vector2 offsetMin, Vector2 offsetMax) {
      rectTransform.offsetMin = offsetMin;
      rectTransform.offsetMax = -offsetMax;
    }

    /// <summary>
    /// Sets the anchors of the preset. The position and size set before keep their values.
    /// </summary>
    public static void setAlignment(RectTransform rectTransform, AlignmentStd alignment) {
      Vector2 min;
      Vector2 max;
      switch(alignment) {
        case AlignmentStd.TopLeft:
          min = new Vector2(0, 1);
          max = new Vector2(0, 1);
          break;
        case AlignmentStd.TopStretch:
          min = new Vector2(0, 1);
          max = new Vector2(1, 1);
          break;
        case AlignmentStd.MiddleLeft:
          min = new Vector2(0, 0.5f);
          max = new Vector2(0, 0.5f);
          break;
        case AlignmentStd.MiddleRight:
          min = new Vector2(1, 0.5f);
          max = new Vector2(1, 0.5f);
          break;
        case AlignmentStd.MiddleStretch:
          min = new Vector2(0, 0.5f);
          max = new Vector2(1, 0.5f);
          break;
        case AlignmentStd.BottomStretch:
          min = new Vector2(0, 0);
          max = new Vector2(1, 0);
          break;
        case AlignmentStd.StretchRight:
          min = new Vector2(1, 0);
          max = new Vector2(1, 1);
          break;
        default:
          min = new Vector2(0, 0);
          max = new Vector2(1, 1);
          break;
      }
      rectTransform.anchorMin = min;
      rectTransform.anchorMax = max;
    }

    public static void setPivot(RectTransform rectTransform, Vector2 pivot) {
      rectTransform.pivot = pivot;
    }

    public static TextStd createText(string name) {
      TextStd text = createGraphicObject(name).AddComponent<TextStd>();
      text._init();
      return text;
    }

    public static ImageStd createImage(string name) {
      ImageStd image = createGraphicObject(name).AddComponent<ImageStd>();
      image._init();
      return image;
    }

    public static EmptyStd createEmpty(string name) {
      EmptyStd empty = new EmptyStd();
      empty._init(name);
      return empty;
    }

    public static ToggleStd createToggle(string name) {
      ToggleStd toggle = createRectObject(name).AddComponent<ToggleStd>();
      toggle._init();
      return toggle;
    }

    public static ScrollbarStd createScrollbar(string name) {
      ScrollbarStd scrollbar = createRectObject(name).AddComponent<ScrollbarStd>();
      scrollbar._init();
      return scrollbar;
    }

    /// <summary>
    /// A bare scroll rect: the caller gives it its viewport, content and scrollbars.
    /// </summary>
    public static ScrollRectStd createScrollRect(string name) {
      ScrollRectStd scrollRect = createRectObject(name).AddComponent<ScrollRectStd>();
      scrollRect._init();
      return scrollRect;
    }

    /// <summary>
    /// A scroll rect with a masked viewport over its whole area; addContent puts the scrolled
    /// control in.
    /// </summary>
    public static ScrollRectStd createScrollView(string name) {
      ScrollRectStd scrollRect = createScrollRect(name);
      ImageStd viewport = createImage("Viewport");
      scrollRect.addChild(viewport);
      viewport.setAlignment(AlignmentStd.StretchStretch);
      viewport.setRectTransformOffsets(new Vector2(0, 0), new Vector2(0, 0));
      viewport.gameObject.AddComponent<Mask>();
      scrollRect.viewport = viewport.getRectTransform();
      return scrollRect;
    }

    /// <summary>
    /// A button drawn as a plain image of the given colour.
    /// </summary>
    public static ButtonStd createSimpleButton(string name, Color color) {
      ButtonStd button = createRectObject(name).AddComponent<ButtonStd>();
      button._init(name, color);
      return button;
    }

    /// <summary>
    /// Shades the screen, destroys the window once it is fully shaded, then unshades.
    /// </summary>
    public static void destroyWindowWithShadingTween(UIWindowBase window) {
      GameContext.levelManager.createShadingTween(() => {
        window.destroy();
        GameContext.levelManager.createUnshadingTween();
      });
    }

    private static GameObject createRectObject(string name) {
      return new GameObject(name, typeof(RectTransform));
    }

    /// <summary>
    /// A graphic needs a CanvasRenderer to draw on a canvas.
    /// </summary>
    private static GameObject createGraphicObject(string name) {
      GameObject gameObject = createRectObject(name);
      gameObject.AddComponent<CanvasRenderer>();
      return gameObject;
    }
  }
}
