using App;
using UnityEngine;
using UnityEngine.UI;

namespace ni.ui.std {
  /// <summary>
  /// A ScrollRect that takes part in the IControlStd layout helpers. Its viewport, content and
  /// scrollbar are either set by the caller (the dropdown template) or built by
  /// UIHelper.createScrollView, whose content is then given with addContent.
  /// </summary>
  public class ScrollRectStd : UnityEngine.UI.ScrollRect, IControlStd {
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

    /// <summary>
    /// Makes the control the scrolled content: it goes into the viewport (or straight into the
    /// scroll rect when there is none), keeping its own layout, and its size is what scrolls.
    /// </summary>
    public void addContent(IControlStd control) {
      GameObject parent = viewport != null ? viewport.gameObject : gameObject;
      PositionUtils.addChild(parent, control.getGameObject(), false);
      content = control.getRectTransform();
    }

    public GameObject getGameObject() {
      return gameObject;
    }
  }
}
