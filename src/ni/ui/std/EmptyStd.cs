/*
 * A plain IControlStd wrapper, not a component, that owns a new GameObject carrying only a
 * RectTransform, so it serves as a layout container such as the dropdown list's Content. _init
 * creates the GameObject and caches the RectTransform. Every other member needs _init to have run
 * first, or both are null.
 */
using App;
using ni.ui.std;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ni.ui.std {
  public class EmptyStd : IControlStd {
    public GameObject gameObject;
    private RectTransform myRectTransform;
    
    public void _init(string name) {
      gameObject = new GameObject(name);
      // The RectTransform is cached here, so getRectTransform needs no lookup and no null check.
      myRectTransform = gameObject.AddComponent<RectTransform>();
      setPivot(new Vector2(0, 1));
    }

    public RectTransform getRectTransform() {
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
