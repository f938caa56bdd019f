using App;
using UnityEngine;
using UnityEngine.UI;

namespace ni.ui.std {
  /// <summary>
  /// A Text that takes part in the IControlStd layout helpers.
  /// </summary>
  public class TextStd : UnityEngine.UI.Text, IControlStd {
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

    public void setRectTransformOffsets(Vector2 offsetMin, Vector2 offsetMax) {
      UIHelper.setRectTransformOffsets(getRectTransform(), offsetMin, offsetMax);
    }

    public void setAlignment(AlignmentStd alignment) {
      UIHelper.setAlignment(getRectTransform(), alignment);
    }

    public void setPivot(Vector2 pivot) {
      UIHelper.setPivot(getRectTransform(), pivot);
    }

    public GameObject getGameObject() {
      return gameObject;
    }
  }
}
