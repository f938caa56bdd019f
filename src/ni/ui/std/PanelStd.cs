/*
 * A non-component IControlStd that creates its own GameObject with a CanvasRenderer and a coloured
 * ImageStd, giving a filled rectangle that other controls can be parented into. _init must run
 * first, because it creates the GameObject that every other member reads and it sets the top-left
 * pivot. The RectTransform is found on first use and then cached.
 */
using App;
using ni.ui.std;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ni.ui.std {
  public class PanelStd : IControlStd  {
    public GameObject gameObject;
    private RectTransform myRectTransform;

    public void _init(string name, Color color) {
      // No RectTransform is added by hand. Adding the image, a Unity UI Graphic, brings one in,
      // and getRectTransform relies on that.
      gameObject = new GameObject(name);
      gameObject.AddComponent<CanvasRenderer>();
      ImageStd image = gameObject.AddComponent<ImageStd>();
      image.color = color;
      setPivot(new Vector2(0, 1));
    }

    /// <summary>
    /// Вернет сгенерированный юнити-компонент поля RectTransform. Сгенерированные компоненты ленивы по умолчанию.
    /// </summary>
    public RectTransform getRectTransform() {
      // This reads gameObject, so calling it before _init fails on a null GameObject.
      if(myRectTransform == null) {
        myRectTransform = gameObject.GetComponent<RectTransform>();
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
