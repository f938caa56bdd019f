/*
 * Event carrying one name string, copied from the constructor argument.
 */
using ni.events;

namespace Events
{
  public class NameEvent : AbstractEvent
  {
    public string name;

    public NameEvent(string index)
    {
      name = index;
    }
  }
}
