/*
 * Describes one craft recipe loaded from JSON: display data, availability rules, and a list of
 * features that carry conditions, costs and actions. Loading builds each feature through
 * FeatureFabric and takes the recipe's cost and products from the feature named "craft".
 * completeCraft first checks every feature, then spends and runs actions feature by feature, and
 * fires CraftCompleteEvent when all succeed.
 */
using System.Collections.Generic;
using App;
using ni.game.logic.actions;
using ni.game.logic.conditions;
using ni.game.logic.features;
using ni.serialization;
using ni.utils.calc;
using ni.utils.str;
using UnityEngine;

namespace ni.game.logic.craft
{
  public class CraftRecipe : ISerializable
  {
    private Str myName;
    private Str myIconName;
    private Str myIconSequence;
    private Str myType;
    private Str mySwitchVar;
    private Str myRepeatsVar;
    private int myMinLevel;
    private bool myIsOpenByUser;
    private static readonly Str str_craft = Str.create("craft");

    private readonly List<FeatureBase> myFeatures = new List<FeatureBase>();
    /// <summary>
    /// Both lists start empty, so a recipe without a "craft" feature reports no cost and no
    /// product.
    /// </summary>
    private IReadOnlyList<CalcVar> myCost = new List<CalcVar>();
    private List<CalcVar> myTargetResources = new List<CalcVar>();

    // big icon
    public Vector2 myBigIconPosition;
    public Vector2 myBigIconScale;

    public Str IconName => myIconName;
    public Str IconSequence => myIconSequence;
    public Vector2 BigIconPosition => myBigIconPosition;
    public Vector2 BigIconScale => myBigIconScale;

    public Str getName()
    {
      return myName;
    }

    public Str getType()
    {
      return myType;
    }

    public int getMinLevel()
    {
      return myMinLevel;
    }

    public bool isAvailable(int accessLevel)
    {
      // && binds tighter than ||, so a recipe the user opened is always available. Otherwise it
      // needs minLevel <= accessLevel and a passing switch variable; for example, min level 5 with
      // access level 4 is unavailable unless opened.
      return isOpenByUser() || getMinLevel() <= accessLevel && checkSwitchVarCondition();
    }

    private bool checkSwitchVarCondition()
    {
      return LogicHelper.checkSwitchVar(mySwitchVar);
    }

    public Str getRepeatsVarName()
    {
      return myRepeatsVar;
    }

    public bool isOpenByUser()
    {
      return myIsOpenByUser;
    }

    public void setIsOpenByUser(bool isOpen)
    {
      myIsOpenByUser = isOpen;
    }

    /// <summary>
    /// Every feature's cost and custom variables are refreshed; as at load time, only the feature
    /// named "craft" supplies cost and products, and the others need no changeVariables action.
    /// </summary>
    public void updateFromVar()
    {
      for (int i = 0; i < myFeatures.Count; i++)
      {
        myFeatures[i].updateCostFromVar();
        var action = (ChangeVariablesAction) myFeatures[i].getActionByType(SystemStrings.str_changeVariables);
        if (action != null && action.hasCustomVariable())
        {
          action.setCustomVariablesFromLevelObject();
        }
        if (myFeatures[i].getName() == str_craft)
        {
          myCost = myFeatures[i].getCost();
          // As at load, if several features are named craft the last one sets cost and products.
          myTargetResources = action.myVariables;
        }
      }
    }

    public void unSerialize(JsonSerializer jsonCraft)
    {
      myName = jsonCraft.getStr("recipe");
      myIconName = jsonCraft.getStr("iconName");
      myIconSequence = jsonCraft.getStr("iconSequence");
      myBigIconPosition = jsonCraft.getVector2("bigIconPosition", default);
      myBigIconScale = jsonCraft.getVector2("bigIconScale", default);
      myType = jsonCraft.getStr("type");
      mySwitchVar = jsonCraft.getStr("switchVar");
      // Registered as an int variable starting at 0, so it exists before the availability check
      // reads it; the repeats variable below is registered the same way, starting at -1.
      if (!Str.isNullOrEmpty(mySwitchVar))
      {
        GameContext.logicManager.addVariableInt(mySwitchVar, SystemStrings.str_switchresource, 0);
      }
      myRepeatsVar = jsonCraft.getStr("repeatsVar");
      if (!Str.isNullOrEmpty(myRepeatsVar))
      {
        GameContext.logicManager.addVariableInt(myRepeatsVar, SystemStrings.str_levelLogicResource, -1);
      }
      myMinLevel = jsonCraft.getInt("minLevel");

      JsonSerializer.Array featuresArray = jsonCraft.getJsonSerializerArray("features");
      for (int i = 0; i < featuresArray.size(); i++)
      {
        FeatureBase feature = FeatureFabric.loadFromJson(featuresArray.getItem(i), myName, i);
        myFeatures.Add(feature);
        // Products are the variables of this feature's changeVariables action; if several features
        // are named craft, the last one wins.
        if (feature.getName() == str_craft)
        {
          myCost = feature.getCost();
          var action = (ChangeVariablesAction) feature.getActionByType(SystemStrings.str_changeVariables);
          myTargetResources = action.myVariables;
        }
      }
    }

    public void serialize(JsonSerializer serializer)
    {
    }

    /// <summary>
    /// Returns false without spending when any feature fails canBeCompletedCraft. If a later
    /// feature cannot pay during the loop, the spending and actions of earlier features are not
    /// undone.
    /// </summary>
    public bool completeCraft()
    {
      if (canBeCompletedCraft())
      {
        for (int i = 0; i < myFeatures.Count; i++)
        {
          FeatureBase feature = myFeatures[i];
          // Spending happens per feature right before its actions; a feature that can no longer
          // pay, as when the features together cost more than there is, stops the craft there.
          if (!feature.canDoActionsAndSpend())
          {
            return false;
          }
          feature.doActions();
        }
        GameContext.eventRouter.fireEvent(new CraftCompleteEvent(this));
        return true;
      }

      return false;
    }

    /// <summary>
    /// One feature that cannot do its actions or fails its conditions makes the whole recipe
    /// uncompletable; with no features the result is true.
    /// </summary>
    public bool canBeCompletedCraft()
    {
      for (int i = 0; i < myFeatures.Count; i++)
      {
        FeatureBase feature = myFeatures[i];
        // canDo holds the negation of canDoActions and checkTrue the negation of
        // checkAllConditions, so either being true means failure.
        bool canDo = !feature.canDoActions();
        bool checkTrue = !feature.checkAllConditions();
        if (canDo || checkTrue)
        {
          return false;
        }
      }

      return true;
    }

    public IReadOnlyList<CalcVar> getCraftCost()
    {
      return myCost;
    }

    public List<CalcVar> getCraftProduct()
    {
      return myTargetResources;
    }
  }
}
