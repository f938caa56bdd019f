/*
 * Draws the build version as white 12-point text in a 200x20 box at the screen's top-left on each
 * immediate-mode GUI pass.
 */
using UnityEngine;

namespace ni.core
{
    public class BuildVersionStats : MonoBehaviour
    {
        private void OnGUI()
        {
            GUI.Label(myBuildVersionRect, "Build: " + App.GameContext.buildVersion, myStyle);
        }

        private static readonly Rect myBuildVersionRect = new Rect(0, 0, 200, 20);

        /// <summary>
        /// Static, so every instance shares one style built once.
        /// </summary>
        private static readonly GUIStyle myStyle = new GUIStyle
        {
            fontSize = 12,
            normal = new GUIStyleState
            {
                textColor = Color.white
            }
        };
    }
}
