/*
 * A Unity UI Button that also implements IControlStd, so it can be sized, aligned, pivoted and
 * parented with the same UIHelper and PositionUtils calls as the other std controls. _init gives
 * it a renderer and a tinted ImageStd as its click graphic, and every layout setter works through
 * the RectTransform cached by getRectTransform.
 */
using App;
using ni.ui.std;
using UnityEngine;
using UnityEngine.UI;
using Str = ni.utils.str.Str;

namespace ni.ui.std {
  public class ButtonStd : UnityEngine.UI.Button, IControlStd  {
    private RectTransform myRectTransform;

    /// <summary>
    /// The ImageStd added here becomes targetGraphic, so the button's state transitions tint this
    /// image. The pivot is set to the top-left corner (0, 1).
    /// </summary>
    public void _init(string name, Color color) {
      gameObject.AddComponent<CanvasRenderer>();
      ImageStd image = gameObject.AddComponent<ImageStd>();
      image.color = color;
      setPivot(new Vector2(0, 1));
      targetGraphic = image;
    }
    
    /// <summary>
    /// Вернет сгенерированный юнити-компонент поля RectTransform. Сгенерированные компоненты ленивы по умолчанию.
    /// </summary>
    public RectTransform getRectTransform() {
      // The lookup runs on the first call only, and later calls return the cached field.
      if(myRectTransform == null) {
        myRectTransform = GetComponent<RectTransform>();
      }
      return myRectTransform;
    }
    
    public void setRectTransform(Vector2 position, Vector2 size) {
      UIHelper.setRectTransform(getRectTransform(), position, size);
    }
    
    public void setRectTransformOffsets(Vector2 offsetMin, Vector2 offsetMax) {
      UIHelper.setRectTransformOffsets(getRectTransform(), offsetMin, offsetMax);
    }
    
    public void setAlignment(AlignmentStd alignment) {
      UIHelper.setAlignment(getRectTransform(), alignment);
    }
    
    public void setPivot(Vector2 pivot) {
      UIHelper.setPivot(getRectTransform(), pivot);
    }
    
    public void addChild(IControlStd control) {
      PositionUtils.addChild(gameObject, control.getGameObject(), false);
    }
    
    public GameObject getGameObject() {
      return gameObject;
    }
  }
}
