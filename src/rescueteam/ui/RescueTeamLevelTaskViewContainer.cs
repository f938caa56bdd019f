/*
 * Item container specialised to hold RescueTeamLevelTaskView items.
 */
using ni.ui;

namespace rescueteam.ui{
   public class RescueTeamLevelTaskViewContainer: ItemContainer<RescueTeamLevelTaskView> {
   }
}
