/*
 * Loads the worker-training entries shown in the spawn window from JSON and keeps them in two
 * static indexes: by role, and by worker type for entries that have a specialization. Each entry's
 * constructor registers a "<role>_bought" logic variable, adds itself to the role index, loads any
 * nested "workers" items through loadTrainWorkersData (which recurses through the constructor),
 * and parses its conditions. Availability compares profile integers with those conditions, and
 * affordability compares Cost with the GLOBAL_COINS profile value.
 */
using ni.game.logic;
using ni.serialization;
using ni.ui.levelui;
using ni.utils.math;
using ni.utils.str;
using System.Collections.Generic;
using UnityEngine;

namespace rescueteam {
	//данные для спавна бойцов через окно спавна
	public class TrainWorkersData {
		public readonly Str Specialization;
		/// <summary>
		/// Stays null when the item has no "workers" array or the array is empty. getWorkers then
		/// returns null.
		/// </summary>
		private List<TrainWorkersData> workers;
		public readonly Str WorkerRole;
		public readonly int MaxWorkersCount;
		public readonly int Cost;
		public readonly Str Title;
		public readonly Str LockDescription;
		public readonly Str SmallIcon;
		public readonly Str BigIcon;
		public readonly Str BigIconSequence;
		public readonly Vector2 BigIconPosition;
		public readonly Vector2 BigIconScale;
		public readonly WorkerType WorkerType;

		private readonly Events.KeyedRegistry<Str, int> myConditions = new Events.KeyedRegistry<Str, int>(false, "");
		public Events.IIndexedMap<Str, int> Conditions {
			get {
				return this.myConditions;
			}
		}

		/// <summary>
		/// The static registries declared further down are already initialized before this runs, so
		/// the Put calls here are safe. The entry is added to the role index before its children
		/// are loaded.
		/// </summary>
		private TrainWorkersData(JsonSerializer item) {
			Specialization = item.getStr("specialization");
			WorkerRole = item.getStr("role");
			if(!Str.isNullOrEmpty(WorkerRole))
			{
				// Creates the counter that incBuyWorkerVariable later increments, using the same
				// role + "_bought" name.
				App.GameContext.logicManager.addVariableInt(Str.create(WorkerRole + "_bought"), Str.Empty, 0);
			}
			MaxWorkersCount = item.getInt("maxCount", 0);
			Cost = item.getInt("cost", 0);
			Title = item.getStr("title");
			LockDescription = item.getStr("lockDescription");
			SmallIcon = item.getStr("smallIcon");
			BigIcon = item.getStr("bigIcon");
			BigIconSequence = item.getStr("bigIconSequence");
			BigIconPosition = item.getVector2("bigIconPosition", default);
			BigIconScale = item.getVector2("bigIconScale", default);
			this.WorkerType = item.getEnum<WorkerType>("workerType", rescueteam.WorkerType.People);

			if(!Str.isNullOrEmpty(WorkerRole))
			{
				myWorkerDataByRole.Put(WorkerRole, this);
			}

			ni.serialization.JsonSerializer.Array workersTypes = item.getJsonSerializerArray("workers");
			// Children are bucketed under the parent's WorkerType argument, while each child reads
			// its own "workerType" field.
			loadWorkers(workersTypes, this.WorkerType);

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

		public static TrainWorkersData getWorkerDataForRole(Str workerRole)
		{
			return myWorkerDataByRole.GetValueByKey(workerRole);
		}

		public static void incBuyWorkerVariable(Str role)
		{
			// Builds the same role + "_bought" name as the constructor and adds 1 to it.
			var variable = App.GameContext.logicManager.getVariable(Str.create(role + "_bought"), 0f);
			variable.inc(1);
		}


		void loadWorkers(JsonSerializer.Array workersTypes, WorkerType workerType)
		{
			if (workersTypes != null && workersTypes.size() > 0)
			{
				workers = new List<TrainWorkersData>();
				for (int i = 0; i < workersTypes.size(); i++)
				{
					TrainWorkersData defaultRecruitsData = loadTrainWorkersData(workersTypes.getItem(i), workerType);
					if (defaultRecruitsData != null)
					{
						workers.Add(defaultRecruitsData);
					}
				}
			}
		}

		/// <summary>
		/// Clears only the per-type lists. The role index keeps its entries.
		/// </summary>
		public static void clearData()
		{
			specializationsByWorkerType.Clear();
		}

		/// <summary>
		/// The only way an entry is constructed, since the constructor is private. Every entry with
		/// a role gets a title entry. Only entries with a non-empty "specialization" are added to
		/// the per-type list.
		/// </summary>
		public static TrainWorkersData loadTrainWorkersData(JsonSerializer item, WorkerType workerType) {
			TrainWorkersData trainWorkersData = new rescueteam.TrainWorkersData(item);
			if (!Str.isNullOrEmpty(trainWorkersData.WorkerRole))
			{
				//грузим локализацию
				App.GameContext.GetBootManager().getGameDataModel<RescueTeamGameDataModel>().addGlobalResourceNameTitleEntry(
					trainWorkersData.WorkerRole, trainWorkersData.Title);
			}

			if (Str.isNullOrEmpty(item.getStr("specialization")))
			{
				return trainWorkersData;
			}

			// A missing key yields null here, so the list is created and stored on first use for
			// each worker type.
			List <TrainWorkersData> dataByWorkerType = specializationsByWorkerType[workerType];
			if(dataByWorkerType == null)
			{
				dataByWorkerType = new List <TrainWorkersData>();
				specializationsByWorkerType.Put(workerType, dataByWorkerType);
			}
			dataByWorkerType.Add(trainWorkersData);
			return trainWorkersData;
		}

		public static IReadOnlyList<TrainWorkersData> getTrainWorkersData(WorkerType workerType)
		{
			// Returns null for a worker type that has no specialized entries loaded yet.
			return specializationsByWorkerType[workerType];
		}

		public IReadOnlyList<TrainWorkersData> getWorkers()
		{
			return workers;
		}

		private static readonly Collections.HashMap<WorkerType, List<TrainWorkersData>> specializationsByWorkerType = new Collections.HashMap<WorkerType,List<TrainWorkersData>>(true, "TrainWorkersData.specializationsByWorkerType");
		private static readonly Events.KeyedRegistry<Str, TrainWorkersData> myWorkerDataByRole = new Events.KeyedRegistry<Str, TrainWorkersData>(true, "TrainWorkersData.myWorkerDataByRole");

		public bool isAvailable()
		{
			for(int i = 0; i < myConditions.GetCount(); i++)
			{
				Str varName = myConditions.GetKey(i);
				if(App.GameContext.userProfile.GetInt(varName.String) < myConditions.GetItem(i))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Reports only the first failing condition. Example: a variable "STATION_LEVEL" that is
		/// below its threshold gives "%need_STATION%".
		/// </summary>
		public bool isAvailable(out Str failedCondition)
		{
			failedCondition = Str.Empty;
			for(int i = 0; i < myConditions.GetCount(); i++)
			{
				Str varName = myConditions.GetKey(i);
				if(App.GameContext.userProfile.GetInt(varName.String) < myConditions.GetItem(i))
				{
					failedCondition = Str.create(StringUtils.createString(new string[] { "%need_", Str.create(varName.String.Replace("_LEVEL", "")).String, "%" }));
					return false;
				}
			}
			return true;
		}

		public bool isEnoughResources()
		{
			// The check passes when the coins equal Cost. For example, Cost 50 with 50 coins
			// returns true.
			if(Cost > App.GameContext.userProfile.GetInt(SpecialResource.GLOBAL_COINS.ToString()))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Uses the same test that decides whether loadTrainWorkersData adds an entry to the
		/// per-type list.
		/// </summary>
		public bool isSpecialization()
		{
			return !(Str.isNullOrEmpty(Specialization));
		}
	}
}
