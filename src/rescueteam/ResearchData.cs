/*
 * Builds one research entry from a JSON item and applies it to the user profile. The constructor
 * reads plain fields and parses four "key=value;key=value" strings into keyed registries: the cost
 * (keyed by SpecialResource), conditions, worker requirements and profit. isAvailableInProfile and
 * isEnoughResInProfile compare profile integers against these thresholds. spendRessAndAddProfit
 * deducts the cost, then writes the profit values. isBought reports whether any profit variable is
 * already positive.
 */
using ni.serialization;
using ni.ui.levelui;
using ni.utils.math;
using UnityEngine;
using ni.ui.windows.notification;
using ni.utils.str;
using ni.game.logic;

namespace rescueteam {
	/// <summary>
	/// All state is set in the constructor. Only the registries change after that, and only through
	/// their Put calls during parsing.
	/// </summary>
	public class ResearchData {
		public readonly Str myVarName;
		public readonly Str myName;
		public readonly Str myDescription;
		public readonly Str myCostText;
		public readonly Str myIconName;
		public readonly Str myIconSequence;
		public readonly Vector2 myIconPosition;
		public readonly Vector2 myIconScale;
		public readonly ResearchType myType;
		public readonly bool myIsCollector;
		public readonly int myRequiredLevel;

		/// <summary>
		/// Parsed from myCostText. Each key is an enum value whose ToString() name is also used as
		/// the profile key when checking and spending.
		/// </summary>
		private readonly Events.KeyedRegistry<SpecialResource, int> myCost = new Events.KeyedRegistry<SpecialResource, int>(false,"");
		public Events.IIndexedMap<SpecialResource, int> Cost {
			get {
				return this.myCost;
			}
		}
		private readonly Events.KeyedRegistry<Str, int> myConditions = new Events.KeyedRegistry<Str, int>(false,"");
		public Events.IIndexedMap<Str, int> Conditions {
			get {
				return this.myConditions;
			}
		}
		/// <summary>
		/// Has no public accessor. It is read only by spendRessAndAddProfit and isBought.
		/// </summary>
		private readonly Events.KeyedRegistry<Str, int> myProfit = new Events.KeyedRegistry<Str, int>(false,"");
		private readonly Events.KeyedRegistry<Str, int> myWorkerRequirement = new Events.KeyedRegistry<Str, int>(false,"");
		public Events.IIndexedMap<Str, int> WorkerRequirement {
			get {
				return this.myWorkerRequirement;
			}
		}
		/// <summary>
		/// myCostText must be assigned before processCost runs, because processCost reads the field
		/// rather than the JSON item. When the icon vectors are missing, they default to (0,0).
		/// </summary>
		public ResearchData(JsonSerializer item) {
			myName = item.getStr("name");
			myVarName = item.getStr("varName");
			myDescription = item.getStr("description");
			myCostText = item.getStr("cost");
			processCost(); 
			myType = item.getEnum("type", ResearchType.Engineering);
			myIsCollector = item.getBool("isCollector", false);
			myIconName = item.getStr("iconName");
			myIconSequence= item.getStr("iconSequence");
			myIconPosition = item.getVector2("bigIconPosition", default(Vector2));
			myIconScale = item.getVector2("bigIconScale", default(Vector2));

			processConditions(item);
			processProfit(item);
			processWorkerRequirement(item);

			myRequiredLevel = item.getInt("requiredLevel", 0);
		}

		/// <summary>
		/// Uses the same parsing as processProfit and processConditions: split on ';', then on '='.
		/// Each segment must contain '='. Otherwise index 1 does not exist, and an empty segment
		/// from a trailing ';' fails the same way.
		/// </summary>
		void processWorkerRequirement(JsonSerializer item)
		{
			Str workerRequirement = item.getStr("workerRequirement");
			if (!Str.isNullOrEmpty(workerRequirement))
			{
				Str[] profitsTemp = workerRequirement.split(new char[] { ';' });
				foreach(Str str in profitsTemp)
				{
					Str[] profitRes = str.split(new char[] { '=' });
					this.myWorkerRequirement.Put(profitRes[0], NIMathUtils.ParseToInt(profitRes[1].ToString()));
				}
			}
		}

		void processProfit(JsonSerializer item)
		{
			Str profit = item.getStr("profit");
			if (!Str.isNullOrEmpty(profit))
			{
				Str[] profitsTemp = profit.split(new char[] { ';' });
				foreach(Str str in profitsTemp)
				{
					Str[] profitRes = str.split(new char[] { '=' });
					this.myProfit.Put(profitRes[0], NIMathUtils.ParseToInt(profitRes[1].ToString()));
				}
			}
		}

		void processConditions(JsonSerializer item)
		{
			Str conditions = item.getStr("conditions");
			if (!Str.isNullOrEmpty(conditions))
			{
				Str[] conditionsTemp = conditions.split(new char[] { ';' });
				foreach(Str str in conditionsTemp)
				{
					Str[] condition = str.split(new char[] { '=' });
					this.myConditions.Put(condition[0], NIMathUtils.ParseToInt(condition[1].String));
				}
			}
		}

		/// <summary>
		/// Example: "GLOBAL_COINS=100" stores GLOBAL_COINS→100. Enum.Parse throws if the name
		/// before '=' does not match a SpecialResource member.
		/// </summary>
		void processCost()
		{
			if (!Str.isNullOrEmpty(myCostText))
			{
				Str[] costTemp = myCostText.split(new char[] { ';' });
				foreach(Str str in costTemp)
				{
					Str[] cost = str.split(new char[] { '=' });
					this.myCost.Put((SpecialResource) System.Enum.Parse(typeof(SpecialResource), cost[0].ToString()), NIMathUtils.ParseToInt(cost[1].ToString()));
				}
			}
		}

		/// <summary>
		/// The checks run in order (level, then workers, then conditions), and the first one that
		/// fails stops the evaluation.
		/// </summary>
		public bool isAvailableInProfile()
		{
			if (!isLevelRequiredCompleted())
			{
				return false;
			}

			if (!isWorkerRequirementCompleted())
			{
				return false;
			}

			if (!isConditionsCompleted())
			{
				return false;
			}

			return true;
		}

		public bool isLevelRequiredCompleted()
		{
			if (!LogicHelper.isLevelWasCompleted(this.myRequiredLevel))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Every condition variable in the profile must be at least its threshold. An equal value
		/// passes, and an empty registry returns true.
		/// </summary>
		public bool isConditionsCompleted()
		{
			for(int i = 0; i < myConditions.GetCount(); i++)
			{
				if(App.GameContext.userProfile.GetInt(myConditions.GetKey(i).String) < myConditions.GetItem(i))
				{
					return false;
				}
			}
			return true;
		}
		public bool isWorkerRequirementCompleted()
		{
			for(int i = 0; i < myWorkerRequirement.GetCount(); i++)
			{
				if(App.GameContext.userProfile.GetInt(myWorkerRequirement.GetKey(i).String) < myWorkerRequirement.GetItem(i))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Example: cost GLOBAL_COINS=100 with 100 coins in the profile passes; with 99 it fails.
		/// </summary>
		public bool isEnoughResInProfile()
		{
			for(int i = 0; i < myCost.GetCount(); i++)
			{
				if(App.GameContext.userProfile.GetInt(myCost.GetKey(i).ToString()) < myCost.GetItem(i))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Checks first, so a partial deduction never happens. It then fires one
		/// GlobalResourceUpdateEvent for each cost entry after lowering that resource.
		/// </summary>
		bool spendRes()
		{
			if(!isEnoughResInProfile())
			{
				App.GameContext.GetLogger(App.LogLevel.debug)?.Log("red", "Попытка потратить ресы, хотя их не хватает");
				return false;
			}
			App.UserProfileManager profile = App.GameContext.userProfile;
			for(int i = 0; i < myCost.GetCount(); i++)
			{
				SpecialResource res = myCost.GetKey(i);
				profile.IncrementInt(res.ToString(), -myCost.GetItem(i));
				App.GameContext.eventRouter.fireEvent(new GlobalResourceUpdateEvent(res));
			}
			return true;
		}


		/// <summary>
		/// Profit values are set, not added, so the profile ends up holding exactly the configured
		/// number. SaveProfile runs after each profit entry, so with no profit entries nothing is
		/// saved here.
		/// </summary>
		public void spendRessAndAddProfit()
		{
			if(!spendRes())
			{
				return;
			}
			App.UserProfileManager profile = App.GameContext.userProfile;
			for(int i = 0; i < myProfit.GetCount(); i++)
			{
				Str res = myProfit.GetKey(i);
				profile.SetInt(res.String, myProfit.GetItem(i));
				AddNotificationIndicatorEvent.fire(res);
				profile.SaveProfile(false);
			}
		}

		/// <summary>
		/// Returns true as soon as any profit variable is above 0. With no profit entries it always
		/// returns false.
		/// </summary>
		public bool isBought()
		{
			App.UserProfileManager profile = App.GameContext.userProfile;
			for(int i = 0; i < myProfit.GetCount(); i++)
			{
				Str res = myProfit.GetKey(i);
				if (profile.GetInt(res.String) > 0)
				{
					return true;
				}
			}
			return false;
		}
	}
}
