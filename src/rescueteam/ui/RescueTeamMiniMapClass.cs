/*
 * Lazily builds the minimap from its resource on first request, parks it with WindowManager at z
 * 395, places it at the top right and leaves it inactive; later calls return that same instance.
 */
using ni.animation;
using ni.animation.mesh;
using ni.ui;
using ni.ui.levelui;
using ni.utils;
using ni.utils.str;
using UnityEngine;

namespace rescueteam.ui{
    public abstract class RescueTeamMiniMapClass{

        private static RescueTeamMiniMap windowInstance;

        public static RescueTeamMiniMap getInstance(){
            if(null == windowInstance){
                windowInstance = AnimatorRegistry.createFromJson<RescueTeamMiniMap>(Str.create("minimap"));
                WindowManager.park(windowInstance, new Vector3(0, 0, 395));
                LevelUIBase.placeWindowAtRightTop(windowInstance, 0.15f, 0);
                windowInstance.setActive(false);
            }
            return windowInstance;
        }
    }
}
