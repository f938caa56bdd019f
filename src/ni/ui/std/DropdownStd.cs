/*
 * Builds a Unity Dropdown in code, with the child hierarchy the Dropdown component expects. That
 * hierarchy is a caption label, an arrow image, and a hidden Template holding a scroll view whose
 * Content contains one Item toggle with a background, a checkmark and a label. _init wires the
 * built parts into the base Dropdown fields captionText, template and itemText, and loads the
 * arrow and checkmark sprites by path through the resource manager. The layout helpers follow the
 * IControlStd pattern of the other std controls and act on the cached RectTransform.
 */
using App;
using Core;
using ni.ui.std;
using UnityEngine;
using UnityEngine.UI;
using Str = ni.utils.str.Str;

namespace ni.ui.std {
  public class DropdownStd : UnityEngine.UI.Dropdown, IControlStd {
    /// <summary>
    /// These are the resource paths of the arrow and checkmark sprites. Each is created once for
    /// the type and loaded in _init.
    /// </summary>
    private static readonly Str str_arrow = Str.create(@"Textures/ui/std/DropdownArrow");
    private static readonly Str str_check = Str.create(@"Textures/ui/std/CheckMark");

    /// <summary>
    /// The caption text is created in _init and stays null until then, so setCaptionText must not
    /// be called earlier.
    /// </summary>
    public TextStd label;
    private RectTransform myRectTransform;

    /// <summary>
    /// Each child is parented under its container before its pivot, alignment and rect are set.
    /// Every part must be assigned to the Dropdown fields before the list is opened, because Unity
    /// builds the shown list by cloning the Template.
    /// </summary>
    public void _init() {
      setPivot(new Vector2(0, 1));

      label = UIHelper.createText("Label");
      PositionUtils.addChild(gameObject, label.gameObject, false);
      label.setAlignment(AlignmentStd.StretchStretch);
      label.setRectTransformOffsets(new Vector2(10, 6), new Vector2(25, 7));
      label.color = new Color(0.25f, 0.25f, 0.25f, 1f);
      label.font = FontStyleData.LoadFont(Str.create("Arial"));
      
      // captionText is the Text the Dropdown writes the selected option into, so it shares its
      // GameObject with the caption label.
      captionText = label.gameObject.GetComponent<Text>();

      // This adds an ImageStd to the dropdown's own GameObject. The image field is reassigned to
      // the arrow a few steps later, so only the arrow ends up in that field.
      image = gameObject.AddComponent<ImageStd>();

      ImageStd arrow = UIHelper.createImage("Arrow");
      PositionUtils.addChild(gameObject, arrow.gameObject, false);
      arrow.setPivot(new Vector2(0.5f, 0.5f));
      arrow.setAlignment(AlignmentStd.MiddleRight);
      arrow.setRectTransform(new Vector2(-15, 0), new Vector2(20, 20));
      arrow.sprite = GameContext.resourceManager.Load<Sprite>(str_arrow).Asset();
      image = arrow;
      
      ScrollRectStd template = UIHelper.createScrollRect("Template");
      template.scrollSensitivity = 15;
      PositionUtils.addChild(gameObject, template.gameObject, false);
      template.setPivot(new Vector2(0.5f, 1));
      template.setAlignment(AlignmentStd.BottomStretch);
      template.setRectTransform(new Vector2(0, 2), new Vector2(0, 150));
      // The Template stays inactive because the Dropdown uses it only as the source of the list it
      // shows when opened.
      template.gameObject.SetActive(false);
      template.horizontal = false;
      // Scrolling is vertical only and clamped at the ends. The scrollbar hides when the list
      // fits, and the viewport then widens into its space.
      template.movementType = ScrollRect.MovementType.Clamped;
      template.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport;

      ImageStd viewport = UIHelper.createImage("Viewport");
      template.addChild(viewport);
      viewport.setAlignment(AlignmentStd.StretchStretch);
      viewport.setRectTransformOffsets(new Vector2(0, 0), new Vector2(18, 0));
      // The Mask clips list items to the viewport rectangle, so scrolled items do not draw outside
      // the Template.
      viewport.gameObject.AddComponent<Mask>();
      template.viewport = viewport.getRectTransform();
      template.verticalScrollbarSpacing = -3;

      EmptyStd content = UIHelper.createEmpty("Content");
      viewport.addChild(content);
      content.setPivot(new Vector2(0.5f, 1));
      content.setAlignment(AlignmentStd.TopStretch);
      // Content is anchored to the top and pivoted on its top edge, so any height added to it
      // grows downward from the top of the viewport.
      content.setRectTransform(new Vector2(0, 0), new Vector2(0, 28));
      template.content = content.getRectTransform();
      
      ToggleStd item = UIHelper.createToggle("Item");
      content.addChild(item);
      item.setPivot(new Vector2(0.5f, 0.5f));
      item.setAlignment(AlignmentStd.MiddleStretch);
      item.setRectTransform(new Vector2(0, 0), new Vector2(0, 20));
      
      ImageStd itemBackground = UIHelper.createImage("Item Background");
      item.addChild(itemBackground);
      itemBackground.setPivot(new Vector2(0.5f, 0.5f));
      itemBackground.setAlignment(AlignmentStd.StretchStretch);
      itemBackground.setRectTransformOffsets(new Vector2(0, 0), new Vector2(0, 0));
      item.targetGraphic = itemBackground;
      // item.graphic is the checkmark, so isOn decides whether the template item shows it.
      item.isOn = true;
      
      ImageStd itemCheckmark = UIHelper.createImage("Item Checkmark");
      item.addChild(itemCheckmark);
      itemCheckmark.setPivot(new Vector2(0.5f, 0.5f));
      itemCheckmark.setAlignment(AlignmentStd.MiddleLeft);
      itemCheckmark.setRectTransform(new Vector2(10, 0), new Vector2(20, 20));
      itemCheckmark.sprite = GameContext.resourceManager.Load<Sprite>(str_check).Asset();      
      item.graphic = itemCheckmark;

      TextStd itemLabel = UIHelper.createText("Item Label");
      itemLabel.color = new Color(0.25f, 0.25f, 0.25f, 1);
      itemLabel.font = FontStyleData.LoadFont(Str.create("Arial"));
      // This is placeholder text, because the Dropdown writes each option's text through itemText
      // into the cloned labels.
      itemLabel.text = "Option A";
      item.addChild(itemLabel);
      itemLabel.setPivot(new Vector2(0.5f, 0.5f));
      itemLabel.setAlignment(AlignmentStd.StretchStretch);
      itemLabel.setRectTransformOffsets(new Vector2(20, 1), new Vector2(10, 2));

      ScrollbarStd scrollbar = UIHelper.createScrollbar("Scrollbar");
      template.addChild(scrollbar);
      scrollbar.setPivot(new Vector2(1, 1));
      scrollbar.setAlignment(AlignmentStd.StretchRight);
      scrollbar.setRectTransform(new Vector2(0, 0), new Vector2(20, 0));
      // The scrollbar starts inactive, and the AutoHide visibility set on the Template decides
      // later when it appears.
      scrollbar.gameObject.SetActive(false);
      template.verticalScrollbar = scrollbar;
      this.template = template.getRectTransform();
      
      itemText = itemLabel;
    }
    
    /// <summary>
    /// This writes straight to the label, so the Dropdown can overwrite the text when it refreshes
    /// the shown value.
    /// </summary>
    public void setCaptionText(string captionText) {
      label.text = captionText;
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
