/*
 * Creates a LabelContainer sized to a text object, gives it a collider and attaches it to that
 * text object. It runs the container's creation steps in order: name, onObjectCreated, size,
 * collider, applyModifications.
 */
using App.Coloring;
using ni.game.based;
using ni.game.based.text;
using UnityEngine;

namespace App
{
  public static class LabelContainerFactory
  {
    public static LabelContainer CreateLabelFor(string name, TextObjectTMP textObject)
    {
      // The object is started here; InitializeLabelContainer completes its creation by calling
      // onObjectCreated.
      LabelContainer container = BaseObject.startObjectCreation<LabelContainer>(null);
      LabelContainerFactory.InitializeLabelContainer(container, name, textObject);
      return container;
    }

    public static void InitializeLabelContainer(LabelContainer container, string name, TextObjectTMP textObject)
    {
      container.name = name;
      container.onObjectCreated();
      // The container takes the text object's width and height before its collider is added.
      container.setWindowWidth(textObject.getWindowWidth());
      container.setWindowHeight(textObject.getWindowHeight());
      container.addCollider(null);
      container.applyModifications();
      container.TextObject = textObject;
      // Offsets the container by half the text width and half the text height, both negative, from
      // the text object's origin.
      textObject.addChild((BaseObject) container, (Vector3) new Vector2((float) (-(double) textObject.getWindowWidth() / 2.0), (float) (-(double) textObject.getWindowHeight() / 2.0)), false);
    }
  }
}
