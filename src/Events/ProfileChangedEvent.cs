/*
 * An event carrying one integer index, set at construction.
 */
using ni.events;

namespace Events {
  public class ProfileChangedEvent : AbstractEvent {
    public int index;

    public ProfileChangedEvent(int index) {
      this.index = index;
    }
  }
}
