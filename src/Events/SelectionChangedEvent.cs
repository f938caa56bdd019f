/*
 * SelectionManager fires it with true after adding entities, false after removing them.
 */
using ni.events;

namespace Events
{
  public class SelectionChangedEvent : AbstractEvent
  {
    public bool selected;

    public SelectionChangedEvent(bool isSelected)
    {
      selected = isSelected;
    }
  }
}
