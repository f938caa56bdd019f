/*
 * Event naming an action by string with an optional target object; check compares the action with
 * ordinal string equality.
 */
using ni.events;
using ni.game.based;
using UnityEngine;

namespace ni.game.gameresources.events
{
  public class ActionEvent : AbstractEvent
  {
    public readonly string ACTION;
    public readonly BaseObject myTarget;
    
    public ActionEvent(string action)
    {
      ACTION = action;
    }
    
    public ActionEvent(string action, BaseObject target)
    {
      ACTION = action;
      myTarget = target;
    }
    
    public bool check(string action) => ACTION == action;
  }
}
