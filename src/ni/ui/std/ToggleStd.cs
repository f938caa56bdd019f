using App;
using UnityEngine;
using UnityEngine.UI;

namespace ni.ui.std {
  /// <summary>
  /// A Toggle that takes part in the IControlStd layout helpers. Its background and checkmark are
  /// added as children by the caller.
  /// </summary>
  public class ToggleStd : UnityEngine.UI.Toggle, IControlStd {
    private RectTransform myRectTransform;

    /// <summary>
    /// Only sets the top-left pivot, the shared default for these controls.
    /// </summary>
    public void _init() {
      setPivot(new Vector2(0, 1));
    }

    public RectTransform getRectTransform() {
      if(myRectTransform == null) {
        myRectTransform = GetComponent<RectTransform>();
      }
      return myRectTransform;
    }

    public void setRectTransform(Vector2 position, Vector2 size) {
      UIHelper.setRectTransform(getRectTransform(), position, size);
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
