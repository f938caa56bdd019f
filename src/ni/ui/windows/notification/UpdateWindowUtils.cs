/*
 * Maps a window type to that window's update event and fires it; a UIButtonType is converted to
 * UIWindowType by casting, so both enums must share the numeric value for the same window. Each
 * event class holds one static instance without data and sends it through the game's event router.
 * Types with no matching case do nothing.
 */
using App;
using ni.events;
using UnityEngine;

namespace ni.ui.windows.notification {
    public static class UpdateWindowUtils {
        /// <summary>
        /// Six window types fire an update; every other value falls through to the default case and
        /// fires nothing.
        /// </summary>
        public static void updateWindowContent(UIWindowType type) {
            switch (type) {
                case UIWindowType.CreateBuildingWindow: 
                    CreateBuildingWindowUpdateEvent.fire();
                    break;
                
                case UIWindowType.BuyWorkerWindow: 
                    BuyWorkerWindowUpdateEvent.fire();
                    break;
                
                case UIWindowType.ScienceWindow: 
                    ScienceWindowUpdateEvent.fire();
                    break;
                
                case UIWindowType.ResearchWindow: 
                    ResearchWindowUpdateEvent.fire();
                    break;
                
                case UIWindowType.BuyTechnicWindow: 
                    BuyTechnicWindowUpdateEvent.fire();
                    break;
                
                case UIWindowType.MapWindow: 
                    MapWindowUpdateEvent.fire();
                    break;
                
                default: break;
            }
        }
        
        /// <summary>
        /// Converts by underlying value, not by name, so a button value that equals no handled
        /// window type has no effect. tryAddNotificationIndicator calls this for each passing
        /// check's button type.
        /// </summary>
        public static void updateWindowContent(UIButtonType type) {
            updateWindowContent((UIWindowType)type);
        }
    }
    
    /// <summary>
    /// Like the other update events here, it has no fields, so listeners learn only that this
    /// window should refresh.
    /// </summary>
    public class CreateBuildingWindowUpdateEvent : AbstractEvent {
        private static readonly CreateBuildingWindowUpdateEvent _event = new CreateBuildingWindowUpdateEvent();
    
        public static void fire() {
            GameContext.eventRouter.fireEvent(_event);
        }
    }
    
    public class BuyWorkerWindowUpdateEvent : AbstractEvent {
        private static readonly BuyWorkerWindowUpdateEvent _event = new BuyWorkerWindowUpdateEvent();
    
        public static void fire() {
            GameContext.eventRouter.fireEvent(_event);
        }
    }
    
    public class ScienceWindowUpdateEvent : AbstractEvent {
        private static readonly ScienceWindowUpdateEvent _event = new ScienceWindowUpdateEvent();
    
        public static void fire() {
            GameContext.eventRouter.fireEvent(_event);
        }
    }
    
    public class ResearchWindowUpdateEvent : AbstractEvent {
        private static readonly ResearchWindowUpdateEvent _event = new ResearchWindowUpdateEvent();

        public static void fire() {
            GameContext.eventRouter.fireEvent(_event);
        }
    }
    
    public class BuyTechnicWindowUpdateEvent : AbstractEvent {
        private static readonly BuyTechnicWindowUpdateEvent _event = new BuyTechnicWindowUpdateEvent();

        public static void fire() {
            GameContext.eventRouter.fireEvent(_event);
        }
    }
    
    public class MapWindowUpdateEvent : AbstractEvent {
        private static readonly MapWindowUpdateEvent _event = new MapWindowUpdateEvent();
    
        public static void fire() {
            GameContext.eventRouter.fireEvent(_event);
        }
    }
}
