/*
 * Item container specialised for achievement rows; it adds no members.
 */
using ni.ui;
using UnityEngine;

namespace rescueteam.ui.achieveWindow
{
    public class RescueTeamAchieveItemContainer : ItemContainer<AchieveItem>
    {
        
    }
}
