/*
 * Builds the icon-and-number lines of info popups and tracks which scene objects are highlighted
 * because a player lacks something. Costs and worker needs are checked against current logic
 * variables and available workers: met items go green and unmet ones red. Missing needs are
 * highlighted with a blue selector via highlighObjectWithLabel. The private label list is shared
 * by all these methods, so highlights are added once per label until
 * removeSelectorsFromNotEnoughObjects clears them all. Cost lists are usually passed through
 * getFilteredCostList first, so resources tagged invisible never show or block.
 */
using System.Collections.Generic;
using App;
using Components;
using Core;
using Events;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.ui;
using ni.ui.controls;
using ni.ui.levelui;
using ni.utils.calc;
using ni.utils.str;
using Entity = Core.Entity;

namespace ni.utils.ui
{
	public static class InfoPopupUtils
	{
		public static Str getCustomSmallIconName(Str iconName)
		{
			// Swaps every occurrence of the large-icon prefix for the small one, e.g.
			// "sourcesicolargeX" becomes "sourcesicoX"; other names come back unchanged.
			if (iconName.String.StartsWith("sourcesicolarge"))
			{
				return Str.create(iconName.String.Replace("sourcesicolarge", "sourcesico"));
			}
			return iconName;
		}

		/// <summary>
		/// Clears every highlight added through highlighObjectWithLabel and empties the shared
		/// label list, so later calls can highlight the same labels again.
		/// </summary>
		public static void removeSelectorsFromNotEnoughObjects()
		{
			for (int i = 0; i < InfoPopupUtils._selectedObjectsLabesList.Count; i++)
			{
				SetSelectorByObjName.removeSelectorsFromEntitiesWithLabel(InfoPopupUtils._selectedObjectsLabesList[i]);
			}
			InfoPopupUtils._selectedObjectsLabesList.Clear();
		}

		/// <summary>
		/// Returns true when the entity has no descriptor or no actor-work feature, because both
		/// shortage flags stay false in that case.
		/// </summary>
		public static bool isEnoughResourcesAndWorkersToWorkWithEntity(Entity entity)
		{
			bool result = false;
			bool result2 = false;
			GameObjectDescriptorComponent descriptorComponent = entity.GetComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
			if (descriptorComponent != null)
			{
				ActorWorkFeature actorWorkFeature = (ActorWorkFeature)descriptorComponent.GetGameObjectDescriptor().getFeature(SystemStrings.str_actorWork);
				if (actorWorkFeature != null)
				{
					// Hidden resources are filtered out first so they never block work; e.g. cost
					// 5 with 3 held sets the shortage flag, and the method returns false.
					IReadOnlyList<CalcVar> filteredCostList = InfoPopupUtils.getFilteredCostList(actorWorkFeature.getCost());
					for (int i = 0; i < filteredCostList.Count; i++)
					{
						if (GameContext.logicManager.getVariable(filteredCostList[i].getName(), 0f).getValue() < filteredCostList[i].getValue())
						{
							result = true;
							break;
						}
					}
					IReadOnlyList<Str> actorRoles = actorWorkFeature.getActorRoles();
					for (int j = 0; j < actorRoles.Count; j++)
					{
						// Empty role names are skipped; a role whose available workers fall below
						// its required amount ends the check.
						if (!Str.isNullOrEmpty(actorRoles[j]) && UnitWorkComponent.CountAvailableWorkers(actorRoles[j]) < actorWorkFeature.getWorkersAmount(actorRoles[j]))
						{
							result2 = true;
							break;
						}
					}
				}
			}
			return !result && !result2;
		}

		/// <summary>
		/// Returns only the shortfalls, not the full costs: cost 10 with 4 held yields an entry of
		/// 6. An unknown variable reads as 0, so its whole cost is listed.
		/// </summary>
		public static IReadOnlyList<CalcVar> getNotEnoughResourcesList(IReadOnlyList<CalcVar> costList)
		{
			List<CalcVar> list = new List<CalcVar>();
			for (int i = 0; i < costList.Count; i++)
			{
				CalcVar calcVar = costList[i];
				Str name = calcVar.getName();
				float value = calcVar.getValue();
				float value2 = GameContext.logicManager.getVariable(name, 0f).getValue();
				if (value2 < value)
				{
					list.Add(new CalcVar(name, value - value2, 0f, null));
				}
			}
			return list;
		}

		/// <summary>
		/// Same shortfall calculation over a keyed registry walked by index. The held amount is
		/// read under the raw key, but the result entry carries the name mapped through
		/// getResourceNameForProfileRequirement.
		/// </summary>
		public static IReadOnlyList<CalcVar> getNotEnoughResourcesListMapPopup(KeyedRegistry<Str, int> costList)
		{
			List<CalcVar> list = new List<CalcVar>();
			for (int i = 0; i < costList.GetCount(); i++)
			{
				Str key = costList.GetValueByKey(i);
				float value = costList.GetValueByKey(key);
				float value2 = GameContext.logicManager.getVariable(key, 0f).getValue();
				if (value2 < value)
				{
					list.Add(new CalcVar(LogicHelper.getResourceNameForProfileRequirement(key), value - value2, 0f, null));
				}
			}
			return list;
		}

		/// <summary>
		/// Appends the produced variables to the caller's list and returns true only when a
		/// non-empty list was added. The takeByHover feature is tried only when the object has no
		/// actor-work feature at all. An actor-work feature without returned-to-base variables
		/// gives false and no fallback.
		/// </summary>
		public static bool getVariablesForProducedItem(GameObjectDescriptor god, List<CalcVar> resourcesList)
		{
			if (god != null)
			{
				ActorWorkFeature actorWorkFeature = (ActorWorkFeature)god.getFeature(SystemStrings.str_actorWork);
				if (actorWorkFeature != null)
				{
					FeatureBase returnedToBaseFeature = actorWorkFeature.getReturnedToBaseFeature();
					if (returnedToBaseFeature != null)
					{
						ActionBase actionByType = returnedToBaseFeature.getActionByType(SystemStrings.str_changeVariables);
						if (actionByType != null)
						{
							List<CalcVar> myVariables = ((ChangeVariablesAction)actionByType).myVariables;
							if (myVariables.Count > 0)
							{
								resourcesList.AddRange(myVariables);
								return true;
							}
						}
					}
				}
				else
				{
					FeatureBase feature = god.getFeature(Str.create("takeByHover"));
					if (feature != null)
					{
						ActionBase actionByType2 = feature.getActionByType(SystemStrings.str_changeVariables);
						if (actionByType2 != null)
						{
							List<CalcVar> myVariables2 = ((ChangeVariablesAction)actionByType2).myVariables;
							if (myVariables2.Count > 0)
							{
								resourcesList.AddRange(myVariables2);
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Always returns a new list, empty for null or empty input, keeping only variables not
		/// tagged as invisible level resources.
		/// </summary>
		public static IReadOnlyList<CalcVar> getFilteredCostList(IReadOnlyList<CalcVar> resList)
		{
			List<CalcVar> list = new List<CalcVar>();
			if (resList != null && resList.Count > 0)
			{
				for (int i = 0; i < resList.Count; i++)
				{
					CalcVar calcVar = resList[i];
					if (!GameContext.logicManager.isVariableTagged(calcVar.getName(), SystemStrings.str_levelLogicResourceInvisible))
					{
						list.Add(calcVar);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Acts only for variables not tagged as resources. The object labelled with the variable's
		/// name is highlighted, and the trader is highlighted too when the switch variable
		/// "trader.&lt;name&gt;" is on.
		/// </summary>
		public static void highlightMissingRes(CalcVar resVar, Str traderLabel)
		{
			if (!GameContext.logicManager.isVariableTagged(resVar.getName(), SystemStrings.str_resource))
			{
				InfoPopupUtils.highlighObjectWithLabel(resVar.getName());
				if (LogicHelper.checkSwitchVar(Str.create("trader." + resVar.getName().String)))
				{
					InfoPopupUtils.highlighObjectWithLabel(traderLabel);
				}
			}
		}

		public static void highlighObjectWithLabel(Str resName)
		{
			// The shared list acts as a guard so the same label never gets a second selector.
			if (!InfoPopupUtils._selectedObjectsLabesList.Contains(resName))
			{
				SetSelectorByObjName.addSelectorsToEntitiesWithLabel(resName, SystemStrings.str_blueSelector);
				InfoPopupUtils._selectedObjectsLabesList.Add(resName);
			}
		}

		/// <summary>
		/// Shows the shortfall rather than the requirement: 3 needed with 1 available shows a red
		/// "2"; roles with no shortfall add nothing.
		/// </summary>
		public static void addMissingActorsInfoToLine(IconTextContainer container, ActorWorkFeature actorWorkFeature)
		{
			IReadOnlyList<Str> actorRoles = actorWorkFeature.getActorRoles();
			for (int i = 0; i < actorRoles.Count; i++)
			{
				Str role = actorRoles[i];
				int missingWorkers = actorWorkFeature.getWorkersAmount(role) - UnitWorkComponent.CountAvailableWorkers(role);
				if (missingWorkers > 0)
				{
					IconTextControl iconTextControl = container.addItem();
					iconTextControl.setIcon(LogicHelper.getIconName(role), -1f);
					iconTextControl.setText(missingWorkers.ToString(), InfoPopupUtils.str_Red);
				}
			}
		}

		public static void addMissingCostInfoToLine(IconTextContainer container, IReadOnlyList<CalcVar> missingResourcesList)
		{
			// Values are truncated to whole numbers for display, so 2.7 shows as "2".
			IReadOnlyList<CalcVar> filteredCostList = InfoPopupUtils.getFilteredCostList(missingResourcesList);
			for (int i = 0; i < filteredCostList.Count; i++)
			{
				CalcVar calcVar = filteredCostList[i];
				IconTextControl iconTextControl = container.addItem();
				iconTextControl.setIcon(LogicHelper.getIconName(calcVar.getName()), -1f);
				iconTextControl.setText(((int)calcVar.getValue()).ToString(), InfoPopupUtils.str_Red);
			}
		}

		public static void addToLine(LevelInfoPopup levelInfoPopup, IconTextContainer container, List<LineItem> lineItemList)
		{
			// Sorts the caller's list in place before the items are added, so the caller sees the
			// new order afterwards.
			LineItem.sortLineItems(lineItemList);
			for (int i = 0; i < lineItemList.Count; i++)
			{
				LineItem lineItem = lineItemList[i];
				IconTextControl iconTextControl = container.addItem();
				iconTextControl.setIcon(LogicHelper.getIconName(lineItem.getIcon()), -1f);
				iconTextControl.setText(lineItem.getValue(), lineItem.getFontColor());
				levelInfoPopup.setCostBackSequence(iconTextControl, lineItem.isEnoughRes());
			}
		}

		/// <summary>
		/// isEnoughRes starts true and stays true for an empty registry; any single unmet entry
		/// turns it false while the loop still renders every entry.
		/// </summary>
		public static void addCostToLine(LevelInfoPopup levelInfoPopup, IconTextContainer container, KeyedRegistry<Str, int> profileCost, out bool isEnoughRes)
		{
			isEnoughRes = true;
			for (int i = 0; i < profileCost.GetCount(); i++)
			{
				IconTextControl iconTextControl = container.addItem();
				// The value is read by index through ContainsKey and the key through
				// GetValueByKey, and both are paired for the same index.
				int value = profileCost.ContainsKey(i);
				bool hasEnough = LogicHelper.isEnoughFreeResources(profileCost.GetValueByKey(i), value);
				Str resourceNameForProfileRequirement = LogicHelper.getResourceNameForProfileRequirement(profileCost.GetValueByKey(i));
				if (hasEnough)
				{
					iconTextControl.setText(value.ToString(), InfoPopupUtils.str_Green);
				}
				else
				{
					isEnoughRes = false;
					iconTextControl.setText(value.ToString(), InfoPopupUtils.str_Red);
				}
				iconTextControl.setIcon(LogicHelper.getIconName(resourceNameForProfileRequirement), -1f);
				levelInfoPopup.setCostBackSequence(iconTextControl, hasEnough);
			}
		}

		/// <summary>
		/// With setFont false the text gets a null style instead of the popup's provide font style;
		/// iconScale -1 is passed through to setIcon unchanged.
		/// </summary>
		public static void addProfitToLine(LevelInfoPopup levelInfoPopup, IconTextContainer container, KeyedRegistry<SpecialResource, int> profit, float iconScale = -1f, bool setFont = true)
		{
			for (int i = 0; i < profit.GetCount(); i++)
			{
				IconTextControl iconTextControl = container.addItem();
				int value = profit.ContainsKey(i);
				iconTextControl.setIcon(levelInfoPopup.getSpecialResIconName(profit.GetValueByKey(i)), iconScale);
				if (setFont)
				{
					iconTextControl.setText(value.ToString(), levelInfoPopup.str_ProvideFontStyle);
				}
				else
				{
					iconTextControl.setText(value.ToString(), null);
				}
			}
		}

		public static void addProfitToLine(LevelInfoPopup levelInfoPopup, IconTextContainer container, SpecialResource resourceName, int value, float iconScale = -1f, bool setFont = true)
		{
			IconTextControl iconTextControl = container.addItem();
			iconTextControl.setIcon(levelInfoPopup.getSpecialResIconName(resourceName), iconScale);
			if (setFont)
			{
				iconTextControl.setText(value.ToString(), levelInfoPopup.str_ProvideFontStyle);
				return;
			}
			iconTextControl.setText(value.ToString(), null);
		}

		public static void addProfitToLine(LevelInfoPopup levelInfoPopup, IconTextContainer container, Str resourceName, int value, float iconScale = -1f, bool setFont = true)
		{
			IconTextControl iconTextControl = container.addItem();
			iconTextControl.setIcon(LogicHelper.getIconName(resourceName), iconScale);
			if (setFont)
			{
				iconTextControl.setText(value.ToString(), levelInfoPopup.str_ProvideFontStyle);
				return;
			}
			iconTextControl.setText(value.ToString(), null);
		}

		/// <summary>
		/// Adds one line item per role with the full required count, red and highlighted when
		/// available workers are too few, green otherwise. missingWorkerRole ends as the last short
		/// role that has no workers at all, or stays empty.
		/// </summary>
		public static void addActorItems(ActorWorkFeature actorWorkFeature, List<LineItem> lineItemList, out bool isEnough, out Str missingWorkerRole)
		{
			isEnough = true;
			missingWorkerRole = Str.Empty;
			IReadOnlyList<Str> actorRoles = actorWorkFeature.getActorRoles();
			for (int i = 0; i < actorRoles.Count; i++)
			{
				Str str = actorWorkFeature.getActorRoles()[i];
				int workersAmount = actorWorkFeature.getWorkersAmount(str);
				if (UnitWorkComponent.CountAvailableWorkers(str) < workersAmount)
				{
					lineItemList.Add(new LineItem(str, workersAmount.ToString(), InfoPopupUtils.str_Red, false));
					InfoPopupUtils.highlighObjectWithLabel(str);
					isEnough = false;
					if (UnitWorkComponent.CountAllWorkers(str) == 0)
					{
						missingWorkerRole = str;
					}
				}
				else
				{
					// A role that now meets its need loses any selector it was given earlier.
					if (InfoPopupUtils._selectedObjectsLabesList.Contains(str))
					{
						SetSelectorByObjName.removeSelectorsFromEntitiesWithLabel(str);
					}
					lineItemList.Add(new LineItem(str, workersAmount.ToString(), InfoPopupUtils.str_Green, true));
				}
			}
			// The feature's own check can still mark workers as not enough even when every
			// per-role count passed.
			if (!actorWorkFeature.isEnoughWorkers())
			{
				isEnough = false;
			}
		}

		/// <summary>
		/// Held and required amounts are both truncated before comparing: 4.9 held against a cost
		/// of 5 compares 4 &lt; 5, so the item is red.
		/// </summary>
		public static void addCostItems(IReadOnlyList<CalcVar> costList, List<LineItem> lineItemList, Str traderLabel, out bool isEnough)
		{
			isEnough = true;
			for (int i = 0; i < costList.Count; i++)
			{
				CalcVar calcVar = costList[i];
				int cost = (int)calcVar.getValue();
				if ((int)GameContext.logicManager.getVariable(calcVar.getName(), 0f).getValue() < cost)
				{
					lineItemList.Add(new LineItem(calcVar.getName(), cost.ToString(), InfoPopupUtils.str_Red, false));
					InfoPopupUtils.highlightMissingRes(calcVar, traderLabel);
					isEnough = false;
				}
				else
				{
					lineItemList.Add(new LineItem(calcVar.getName(), cost.ToString(), InfoPopupUtils.str_Green, true));
				}
			}
		}

		public static readonly Str str_Green = Str.create("ResValueGreenFontStyle");

		public static readonly Str str_Red = Str.create("ResValueRedFontStyle");

		/// <summary>
		/// Labels currently highlighted through highlighObjectWithLabel, shared across all calls of
		/// this static class.
		/// </summary>
		private static readonly List<Str> _selectedObjectsLabesList = new List<Str>();
	}
}
