/*
 * A Unity UI Image that also implements IControlStd, so images can be sized, aligned and parented
 * with the same helper calls as the other std controls. _init only sets a top-left pivot of (0,
 * 1). Each layout setter forwards to UIHelper through the RectTransform, which is found on first
 * use and then cached.
 */
using App;
using ni.ui.std;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ni.ui.std {
  public class ImageStd : UnityEngine.UI.Image, IControlStd {
    private RectTransform myRectTransform;

    /// <summary>
    /// Code that adds an ImageStd with AddComponent and never calls this, as ButtonStd and
    /// DropdownStd do, keeps whatever pivot Unity gave the RectTransform.
    /// </summary>
    public void _init() {
      setPivot(new Vector2(0, 1));      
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
