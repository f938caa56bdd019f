/*
 * Event payloads for crafting: a recipe opened by name, a finished craft fired by
 * CraftRecipe.completeCraft, and a recipe's time to use. Each carries only what its constructor
 * receives.
 */
using ni.events;

namespace ni.game.logic.craft
{
  public class CraftRecipeOpenEvent : AbstractEvent
  {
    public string myCraftRecipeName;

    public CraftRecipeOpenEvent(string craftRecipeName)
    {
      myCraftRecipeName = craftRecipeName;
    }
  }

  public class CraftCompleteEvent : AbstractEvent
  {
    public CraftRecipe myCraftRecipe;

    public CraftCompleteEvent(CraftRecipe craftRecipe)
    {
      myCraftRecipe = craftRecipe;
    }
  }
  
  public class CraftRecipeTimeToUseEvent : AbstractEvent
  {
    public CraftRecipe RECIPE;

    public CraftRecipeTimeToUseEvent(CraftRecipe recipe)
    {
      RECIPE = recipe;
    }
  }
}
