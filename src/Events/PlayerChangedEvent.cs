/*
 * An event carrying one integer index, set at construction.
 */
using ni.events;

namespace Events {
  public class PlayerChangedEvent : AbstractEvent {
    public int index;

    public PlayerChangedEvent(int index) {
      this.index = index;
    }
  }
}
