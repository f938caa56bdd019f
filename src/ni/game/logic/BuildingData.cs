/*
 * Describes one building type read from JSON, and answers questions about it against the user
 * profile that GameContext exposes. The constructor parses the cost, special-cost and profit
 * strings into CalcVar lists and reads the other settings. Later calls compare those lists with
 * profile integers: the cost check uses myCost, and the availability checks use mySpecialCost. The
 * level check reads the loaded LevelObject. saveProfitToFile writes the profit values into the
 * profile. The per-building built counter sits under a derived profile key that
 * increaseBuiltCount, getBuiltCount and isBuildLimitAchieved all share.
 */
using System.Collections.Generic;
using App;
using ni.game.based;
using ni.serialization;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace ni.game.logic
{
	public class BuildingData
	{
		public BuildingData(JsonSerializer item)
		{
			myName = item.getStr("name");
			// The built counter key is the name plus a suffix, so "farm" becomes "farm_built";
			// getBuiltCount and increaseBuiltCount both use this key.
			myUserProfileBuiltKey = Str.create(myName.String + "_built");
			myDescription = item.getStr("description");
			myCostText = item.getStr("cost");
			// Each entry must read name=number and entries are separated by ';'. For example,
			// "wood=10;stone=5" yields two CalcVars, wood 10 and stone 5. myCost starts as an
			// empty list, so an empty cost text leaves it empty rather than null.
			if (!Str.isNullOrEmpty(myCostText))
			{
				Str[] costTexts = myCostText.split(';');
				foreach (Str costText in costTexts)
				{
					Str[] tok = costText.split('=');
					myCost.Add(new CalcVar(tok[0], NIMathUtils.ParseToFloat(tok[1].ToString()), 0, null));
				}
			}
			// Unlike myCost, mySpecialCost and myProfit stay null when their text is empty. The
			// methods below treat null as "no conditions" and "nothing to save".
			Str specialCostText = item.getStr("specialCost");
			if (!Str.isNullOrEmpty(specialCostText))
			{
				Str[] costTexts = specialCostText.split(';');
				mySpecialCost = new List<CalcVar>(costTexts.Length);
				for (int i = 0; i < costTexts.Length; i++)
				{
					Str[] tok = costTexts[i].split('=');
					mySpecialCost.Add(new CalcVar(tok[0], NIMathUtils.ParseToFloat(tok[1].ToString()), 0, null));
				}
			}
			Str profitText = item.getStr("profit");
			if (!Str.isNullOrEmpty(profitText))
			{
				Str[] costTexts = profitText.split(';');
				myProfit = new List<CalcVar>(costTexts.Length);
				for (int i = 0; i < costTexts.Length; i++)
				{
					Str[] tok = costTexts[i].split('=');
					myProfit.Add(new CalcVar(tok[0], NIMathUtils.ParseToFloat(tok[1].ToString()), 0, null));
				}
			}
			myIsUpgradable = item.getBool("upgradable", false);
			myMinLvl = item.getInt("minLvl", 0);
			myMinWorkers = item.getInt("minWorkers", 0);
			myIconName = item.getStr("iconName");
			myIconSequence = item.getStr("iconSequence");
			myIconPosition = item.getVector2("bigIconPosition", default(Vector2));
			myIconScale = item.getVector2("bigIconScale", default(Vector2));
			myRole = item.getStr("role");
			myBuildingType = item.getEnum("buildingType", BuildingType.production);
			DescriptionIfCondFailed = item.getStr("descriptionIfCondFailed");
			// -1 is the default and means no limit; see isBuildLimitAchieved.
			myMaxCount = item.getInt("maxCount", -1);
		}

		public bool isAvailableInProfile()
		{
			// Every special-cost entry must be met. Values are cast to int before comparing, so a
			// required 2.5 is checked as 2.
			if (mySpecialCost == null) return true;
			for (int i = 0; i < mySpecialCost.Count; i++)
			{
				int value = GameContext.userProfile.GetInt(mySpecialCost[i].getName().String);
				if (value < (int)mySpecialCost[i].getValue()) return false;
			}
			return true;
		}

		public bool isBuildLimitAchieved()
		{
			// A negative maxCount disables the limit. maxCount 0 counts as already reached,
			// because 0 >= 0.
			if (myMaxCount < 0) return false;
			int builtCount = getBuiltCount();
			return builtCount >= myMaxCount;
		}

		public int getBuiltCount()
		{
			return GameContext.userProfile.GetIntOrDefault(myUserProfileBuiltKey.String, 0);
		}

		/// <summary>
		/// Same check as isAvailableInProfile(), but it reports the first unmet entry as a
		/// localization key.
		/// </summary>
		public bool isAvailableInProfile(out Str failedCondition)
		{
			failedCondition = Str.Empty;
			if (mySpecialCost == null) return true;
			for (int i = 0; i < mySpecialCost.Count; i++)
			{
				Str name = mySpecialCost[i].getName();
				int value = GameContext.userProfile.GetInt(name.String);
				if (value < (int)mySpecialCost[i].getValue())
				{
					// The "_LEVEL" part is stripped from the name, so a failed "MINE_LEVEL" entry
					// gives "%need_MINE%".
					failedCondition = Str.create(StringUtils.createString("%need_", Str.create(name.String.Replace("_LEVEL", "")).String, "%"));
					return false;
				}
			}
			return true;
		}

		public bool isEnoughCostInProfile()
		{
			for (int i = 0; i < myCost.Count; i++)
			{
				int value = GameContext.userProfile.GetInt(myCost[i].getName().String);
				if (value < (int)myCost[i].getValue())
				{
					return false;
				}
			}
			return true;
		}

		public void saveProfitToFile()
		{
			// Profit values overwrite the profile entries through SetInt, and the profile is saved
			// after each entry.
			if (myProfit == null) return;
			UserProfileManager userProfile = GameContext.userProfile;
			for (int i = 0; i < myProfit.Count; i++)
			{
				userProfile.SetInt(myProfit[i].getName().String, (int)myProfit[i].getValue());
				userProfile.SaveProfile(false);
			}
		}

		public bool isAvailableLvl()
		{
			// Returns false when no level object is loaded.
			return LevelObject.getLevelObject() != null && LevelObject.getLevelObject().getLevelNum() >= myMinLvl;
		}

		public void increaseBuiltCount()
		{
			GameContext.userProfile.IncrementInt(myUserProfileBuiltKey.String, 1);
		}

		public readonly Str myName;
		public readonly Str myUserProfileBuiltKey;
		public readonly Str myDescription;
		public readonly Str myCostText;
		public readonly int myMinLvl;
		public readonly int myMinWorkers;
		public readonly Str myIconName;
		public readonly Str myIconSequence;
		public readonly Vector2 myIconPosition;
		public readonly Vector2 myIconScale;
		public readonly Str myRole;
		public readonly BuildingType myBuildingType;
		public readonly bool myIsUpgradable;
		public readonly Str DescriptionIfCondFailed;
		public readonly int myMaxCount;
		public readonly List<CalcVar> mySpecialCost;
		public IReadOnlyList<CalcVar> SpecialCost { get { return mySpecialCost; } }
		public readonly List<CalcVar> myProfit;
		public readonly List<CalcVar> myCost = new List<CalcVar>();
	}
}
