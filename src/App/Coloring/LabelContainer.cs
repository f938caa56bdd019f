/*
 * Container object that keeps a reference to the text object it was created for.
 */
using ni.ui;
using ni.game.based.text;

namespace App.Coloring
{
  public class LabelContainer : NIContainer
  {
    private TextObjectTMP myTextObject;

    public TextObjectTMP TextObject
    {
      get
      {
        return this.myTextObject;
      }
      set
      {
        this.myTextObject = value;
      }
    }
  }
}
