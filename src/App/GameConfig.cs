/*
 * Loads a fixed set of game tuning values from the JSON resource at Config/appConfig the first
 * time the class is touched, and serves them in two ways. The static constructor calls LoadConfig,
 * which reads each known key through ReadInt, ReadFloat, ReadBool or ReadStr. Each reader writes a
 * typed static field and, when the key is present, also puts the value in one of four Str-keyed
 * hash maps. The named accessors return the fields, while GetInt, TryGetInt and their siblings
 * search the maps and fall back to a caller default. All static field initializers run before the
 * static constructor body, including the maps declared at the bottom, so the maps exist by the
 * time LoadConfig fills them.
 */
using System;
using Collections;
using ni.game.based;
using ni.serialization;
using ni.utils.debug;
using ni.utils.str;
namespace App
{
	public static class GameConfig
	{
		/// <summary>
		/// Must be initialized before json, which uses it. Static initializers run in textual
		/// order, and this field comes first.
		/// </summary>
		private static readonly Str strResPath = Str.create("Config/appConfig");

		/// <summary>
		/// Created once during type initialization and never reassigned here, so every later
		/// LoadConfig call reads this same serializer object.
		/// </summary>
		private static JsonSerializer json = 
			JsonSerializer.createFromCommonTextFile(GameConfig.strResPath, true);

		/// <summary>
		/// Runs LoadConfig before any member is first used, so the accessors never return unloaded
		/// values. An exception thrown here, such as one from ReadBool, surfaces as
		/// TypeInitializationException on that first use and on every later use of the class.
		/// </summary>
		static GameConfig()
		{
			GameConfig.LoadConfig();
		}

		/// <summary>
		/// Each call rewrites every backing field. A key missing on that call resets its field to
		/// 0, false or null but leaves any earlier map entry in place, because the readers skip the
		/// map when a key is missing.
		/// </summary>
		public static void LoadConfig()
		{
			_booster_boat_jobspeed = ReadFloat("booster_boat_jobspeed");
			_boosterWorkerRunspeedAmuletTime = ReadInt("boosterWorkerRunspeedAmuletTime");
			_CharacterSpeed = ReadFloat("CharacterSpeed");
			_TimeoutBuildingIncome = ReadInt("TimeoutBuildingIncome");
			_booster_worker_jobspeed = ReadFloat("booster_worker_jobspeed");
			_booster_worker_runspeed = ReadFloat("booster_worker_runspeed");
			_booster_productionspeed_amulet = ReadFloat("booster_productionspeed_amulet");
			_boosterProduceAmuletTime = ReadInt("boosterProduceAmuletTime");
			_booster_vehicle_runspeed = ReadFloat("booster_vehicle_runspeed");
			_booster_runspeed = ReadFloat("booster_runspeed");
			_boosterWorkerJobspeedAmuletTime = ReadInt("boosterWorkerJobspeedAmuletTime");
			_booster_productionspeed = ReadFloat("booster_productionspeed");
			_booster_helicopter_runspeed = ReadFloat("booster_helicopter_runspeed");
			_achieveTooltipOffsetY = ReadInt("achieveTooltipOffsetY");
			_boosterLevelupAmuletTime = ReadInt("boosterLevelupAmuletTime");
			_boosterWorkerAddAmuletTime = ReadInt("boosterWorkerAddAmuletTime");
			_booster_helicopter_jobspeed = ReadFloat("booster_helicopter_jobspeed");
			_startHiredWorkersCount = ReadInt("startHiredWorkersCount");
			_booster_worker_add = ReadInt("booster_worker_add");
			_NewbieMode3StarsExtraTime = ReadInt("NewbieMode3StarsExtraTime");
			_HeliFlyToShopSpeed = ReadFloat("HeliFlyToShopSpeed");
			_boosterRunspeedAmuletTime = ReadInt("boosterRunspeedAmuletTime");
			_WorkerIdleTimeAfterJob = ReadInt("WorkerIdleTimeAfterJob");
			_boosterStoneAmuletTime = ReadInt("boosterStoneAmuletTime");
			_boosterJobspeedAmuletTime = ReadInt("boosterJobspeedAmuletTime");
			_booster_jobspeed = ReadFloat("booster_jobspeed");
			_startResearchPointCount = ReadInt("startResearchPointCount");
			// This is the only bool key. A value other than true or false makes ReadBool throw,
			// which aborts LoadConfig here and leaves every field assigned after this line at its
			// previous value.
			_ShowLevelGuides = ReadBool("ShowLevelGuides");
			_boostersCount = ReadInt("boostersCount");
			_booster_worker_jobspeed_amulet = ReadFloat("booster_worker_jobspeed_amulet");
			_maxInventoryButtonsCount = ReadInt("maxInventoryButtonsCount");
			// A missing key leaves _WorkerMAName null, so WorkerMAName() can return null while
			// GetStr for the same key returns Str.Empty.
			_WorkerMAName = ReadStr("WorkerMAName");
			_maxWorkerIconsToShow = ReadInt("maxWorkerIconsToShow");
			_LevelCompletedEventDelay = ReadInt("LevelCompletedEventDelay");
			_booster_worker_add_amulet = ReadInt("booster_worker_add_amulet");
			_booster_runspeed_amulet = ReadFloat("booster_runspeed_amulet");
			_comment = ReadStr("comment");
			_booster_vehicle_jobspeed = ReadFloat("booster_vehicle_jobspeed");
			_booster_jobspeed_amulet = ReadFloat("booster_jobspeed_amulet");
			_boosterProductionspeedAmuletTime = ReadInt("boosterProductionspeedAmuletTime");
			_HelicopterSpeed = ReadFloat("HelicopterSpeed");
			_startCoinsCount = ReadInt("startCoinsCount");
			_boosterGatherAmuletTime = ReadInt("boosterGatherAmuletTime");
			_boosterVerticalProgressbarTime = ReadInt("boosterVerticalProgressbarTime");
			_booster_worker_runspeed_amulet = ReadFloat("booster_worker_runspeed_amulet");
			_timeToHideAchievePopup = ReadInt("timeToHideAchievePopup");
			_boosterWoodAmuletTime = ReadInt("boosterWoodAmuletTime");
			_booster_boat_runspeed = ReadFloat("booster_boat_runspeed");
			_boosterHorizontalProgressbarTime = ReadInt("boosterHorizontalProgressbarTime");
			_WorkerSpeed = ReadFloat("WorkerSpeed");
		}

		/// <summary>
		/// Each accessor below returns the value captured by the last LoadConfig run. A key missing
		/// from the file yields 0, false or null here, never a caller-supplied default as with the
		/// Get* lookups.
		/// </summary>
		public static float BoosterBoatJobspeed()
		{
			return GameConfig._booster_boat_jobspeed;
		}

		public static int BoosterWorkerRunspeedAmuletTime()
		{
			return GameConfig._boosterWorkerRunspeedAmuletTime;
		}

		public static float CharacterSpeed()
		{
			return GameConfig._CharacterSpeed;
		}

		public static int TimeoutBuildingIncome()
		{
			return GameConfig._TimeoutBuildingIncome;
		}

		public static float BoosterWorkerJobspeed()
		{
			return GameConfig._booster_worker_jobspeed;
		}

		public static float BoosterWorkerRunspeed()
		{
			return GameConfig._booster_worker_runspeed;
		}

		public static float BoosterProductionspeedAmulet()
		{
			return GameConfig._booster_productionspeed_amulet;
		}

		public static int BoosterProduceAmuletTime()
		{
			return GameConfig._boosterProduceAmuletTime;
		}

		public static float BoosterVehicleRunspeed()
		{
			return GameConfig._booster_vehicle_runspeed;
		}

		public static float BoosterRunspeed()
		{
			return GameConfig._booster_runspeed;
		}

		public static int BoosterWorkerJobspeedAmuletTime()
		{
			return GameConfig._boosterWorkerJobspeedAmuletTime;
		}

		public static float BoosterProductionspeed()
		{
			return GameConfig._booster_productionspeed;
		}

		public static float BoosterHelicopterRunspeed()
		{
			return GameConfig._booster_helicopter_runspeed;
		}

		public static int AchieveTooltipOffsetY()
		{
			return GameConfig._achieveTooltipOffsetY;
		}

		public static int BoosterLevelupAmuletTime()
		{
			return GameConfig._boosterLevelupAmuletTime;
		}

		public static int BoosterWorkerAddAmuletTime()
		{
			return GameConfig._boosterWorkerAddAmuletTime;
		}

		public static float BoosterHelicopterJobspeed()
		{
			return GameConfig._booster_helicopter_jobspeed;
		}

		public static int StartHiredWorkersCount()
		{
			return GameConfig._startHiredWorkersCount;
		}

		public static int BoosterWorkerAdd()
		{
			return GameConfig._booster_worker_add;
		}

		public static int NewbieMode3StarsExtraTime()
		{
			return GameConfig._NewbieMode3StarsExtraTime;
		}

		public static float HeliFlyToShopSpeed()
		{
			return GameConfig._HeliFlyToShopSpeed;
		}

		public static int BoosterRunspeedAmuletTime()
		{
			return GameConfig._boosterRunspeedAmuletTime;
		}

		public static int WorkerIdleTimeAfterJob()
		{
			return GameConfig._WorkerIdleTimeAfterJob;
		}

		public static int BoosterStoneAmuletTime()
		{
			return GameConfig._boosterStoneAmuletTime;
		}

		public static int BoosterJobspeedAmuletTime()
		{
			return GameConfig._boosterJobspeedAmuletTime;
		}

		public static float BoosterJobspeed()
		{
			return GameConfig._booster_jobspeed;
		}

		public static int StartResearchPointCount()
		{
			return GameConfig._startResearchPointCount;
		}

		public static bool ShowLevelGuides()
		{
			return GameConfig._ShowLevelGuides;
		}

		public static int BoostersCount()
		{
			return GameConfig._boostersCount;
		}

		public static float BoosterWorkerJobspeedAmulet()
		{
			return GameConfig._booster_worker_jobspeed_amulet;
		}

		public static int MaxInventoryButtonsCount()
		{
			return GameConfig._maxInventoryButtonsCount;
		}

		public static Str WorkerMAName()
		{
			return GameConfig._WorkerMAName;
		}

		public static int MaxWorkerIconsToShow()
		{
			return GameConfig._maxWorkerIconsToShow;
		}

		public static int LevelCompletedEventDelay()
		{
			return GameConfig._LevelCompletedEventDelay;
		}

		public static int BoosterWorkerAddAmulet()
		{
			return GameConfig._booster_worker_add_amulet;
		}

		public static float BoosterRunspeedAmulet()
		{
			return GameConfig._booster_runspeed_amulet;
		}

		public static Str Comment()
		{
			return GameConfig._comment;
		}

		public static float BoosterVehicleJobspeed()
		{
			return GameConfig._booster_vehicle_jobspeed;
		}

		public static float BoosterJobspeedAmulet()
		{
			return GameConfig._booster_jobspeed_amulet;
		}

		public static int BoosterProductionspeedAmuletTime()
		{
			return GameConfig._boosterProductionspeedAmuletTime;
		}

		public static float HelicopterSpeed()
		{
			return GameConfig._HelicopterSpeed;
		}

		public static int StartCoinsCount()
		{
			return GameConfig._startCoinsCount;
		}

		public static int BoosterGatherAmuletTime()
		{
			return GameConfig._boosterGatherAmuletTime;
		}

		public static int BoosterVerticalProgressbarTime()
		{
			return GameConfig._boosterVerticalProgressbarTime;
		}

		public static float BoosterWorkerRunspeedAmulet()
		{
			return GameConfig._booster_worker_runspeed_amulet;
		}

		public static int TimeToHideAchievePopup()
		{
			return GameConfig._timeToHideAchievePopup;
		}

		public static int BoosterWoodAmuletTime()
		{
			return GameConfig._boosterWoodAmuletTime;
		}

		public static float BoosterBoatRunspeed()
		{
			return GameConfig._booster_boat_runspeed;
		}

		public static int BoosterHorizontalProgressbarTime()
		{
			return GameConfig._boosterHorizontalProgressbarTime;
		}

		public static float WorkerSpeed()
		{
			return GameConfig._WorkerSpeed;
		}

		/// <summary>
		/// Returns 0 when the key or its value is missing, and in that case nothing is cached. If
		/// the value fails to parse, the warning is logged but value, which TryParse left at its
		/// fallback, is still cached and returned. A broken value therefore counts as present for
		/// later GetInt calls.
		/// </summary>
		private static int ReadInt(string key)
		{
			ni.utils.json.JSONNode jsonnode =  json.getJSONNode(key);
			// Both an absent node and a node without a value count as missing.
			bool flag = object.ReferenceEquals(jsonnode, null) || jsonnode.Value == null;
			int result;
			if (flag)
			{
				Logger logger = GameContext.GetLogger(LogLevel.debug);
				// Only the bare key is logged, at debug level. GetLogger may return null, hence
				// the conditional call.
				logger?.Log(key, Array.Empty<object>());
				result = 0;
			}
			else
			{
				int value;
				if (!ni.utils.math.NIMathUtils.TryParse(jsonnode.Value, out value))
				{
					Logger warningLogger = GameContext.GetWarningLogger(LogLevel.debug);
					warningLogger?.Log("Error parsing Int! Key: \"" + key + "\"", Array.Empty<object>());
				}
				 _intHashMap.Put(Str.create(key), value);
				result = value;
			}
			return result;
		}

		/// <summary>
		/// Same flow as ReadInt but for floats. A missing key returns 0f and is not cached. A value
		/// that NIMathUtils.TryParse rejects is logged as a warning, yet its out value is still
		/// cached in _floatHashMap and returned, so GetFloat later finds it.
		/// </summary>
		private static float ReadFloat(string key)
		{
			ni.utils.json.JSONNode jsonnode =  json.getJSONNode(key);
			bool flag = object.ReferenceEquals(jsonnode, null) || jsonnode.Value == null;
			float result;
			if (flag)
			{
				Logger logger = GameContext.GetLogger(LogLevel.debug);
				logger?.Log(key, Array.Empty<object>());
				result = 0f;
			}
			else
			{
				float value;
				if (!ni.utils.math.NIMathUtils.TryParse(jsonnode.Value, out value))
				{
					Logger warningLogger = GameContext.GetWarningLogger(LogLevel.debug);
					warningLogger?.Log("Error parsing Float! Key: \"" + key + "\"", Array.Empty<object>());
				}
				 _floatHashMap.Put(Str.create(key), value);
				result = value;
			}
			return result;
		}

		/// <summary>
		/// Unlike the numeric readers, parsing here is unguarded. bool.Parse accepts only true or
		/// false, ignoring case and surrounding whitespace, and throws FormatException otherwise;
		/// the exception propagates out of LoadConfig.
		/// </summary>
		private static bool ReadBool(string key)
		{
			ni.utils.json.JSONNode jsonnode =  json.getJSONNode(key);
			bool flag = object.ReferenceEquals(jsonnode, null) || jsonnode.Value == null;
			bool result;
			if (flag)
			{
				Logger logger = GameContext.GetLogger(LogLevel.debug);
				logger?.Log(key, Array.Empty<object>());
				result = false;
			}
			else
			{
				// For example, "True" is lowered to "true" and parses to true, while "1" or "yes"
				// throws before anything is cached.
				bool value = bool.Parse(jsonnode.Value.ToLower());
				 _boolHashMap.Put(Str.create(key), value);
				result = value;
			}
			return result;
		}

		/// <summary>
		/// Returns null rather than Str.Empty for a missing key and caches nothing. A present value
		/// is wrapped with Str.create, cached and returned.
		/// </summary>
		private static Str ReadStr(string key)
		{
			ni.utils.json.JSONNode jsonnode =  json.getJSONNode(key);
			bool flag = object.ReferenceEquals(jsonnode, null) || jsonnode.Value == null;
			Str result;
			if (flag)
			{
				Logger logger = GameContext.GetLogger(LogLevel.debug);
				logger?.Log(key, Array.Empty<object>());
				result = null;
			}
			else
			{
				Str str = Str.create(jsonnode.Value);
				 _strHashMap.Put(Str.create(key), str);
				result = str;
			}
			return result;
		}

		/// <summary>
		/// Converts the name with Str.create and defers to the Str overload. The lookup only hits
		/// if that Str matches, as a map key, the one ReadInt stored with Str.create(key).
		/// </summary>
		public static int GetInt(string key, int def = 0)
		{
			return GameConfig.GetInt(Str.create(key), def);
		}

		/// <summary>
		/// Searches only _intHashMap, so it sees just the keys LoadConfig read as ints; a key read
		/// as float returns def. Example: with no "startCoinsCount" in the file, StartCoinsCount()
		/// gives 0 but GetInt("startCoinsCount", 100) gives 100 and logs the miss.
		/// </summary>
		public static int GetInt(Str key, int def = 0)
		{
			bool flag = !_intHashMap.ContainsKey(key);
			int result;
			if (flag)
			{
				Logger logger = GameContext.GetLogger(LogLevel.debug);
				logger?.Log("red", "Can't find int constant by key: " + key, Array.Empty<object>());
				result = def;
			}
			else
			{
				result = _intHashMap[key];
			}
			return result;
		}

		public static float GetFloat(string key, float def = 0f)
		{
			return GameConfig.GetFloat(Str.create(key), def);
		}

		/// <summary>
		/// Mirrors GetInt over _floatHashMap. An unparsable value that ReadFloat cached is returned
		/// as stored rather than replaced by def.
		/// </summary>
		public static float GetFloat(Str key, float def = 0f)
		{
			bool flag = !_floatHashMap.ContainsKey(key);
			float result;
			if (flag)
			{
				Logger logger = GameContext.GetLogger(LogLevel.debug);
				logger?.Log("red", "Can't find float constant by key: " + key, Array.Empty<object>());
				result = def;
			}
			else
			{
				result = _floatHashMap[key];
			}
			return result;
		}

		public static bool GetBool(string key, bool def = false)
		{
			return GameConfig.GetBool(Str.create(key), def);
		}

		/// <summary>
		/// Mirrors GetInt over _boolHashMap. Because ReadBool throws on bad text, every cached
		/// entry came from a valid true or false.
		/// </summary>
		public static bool GetBool(Str key, bool def = false)
		{
			bool flag = !_boolHashMap.ContainsKey(key);
			bool result;
			if (flag)
			{
				Logger logger = GameContext.GetLogger(LogLevel.debug);
				logger?.Log("red", "Can't find bool constant by key: " + key, Array.Empty<object>());
				result = def;
			}
			else
			{
				result = _boolHashMap[key];
			}
			return result;
		}

		public static Str GetStr(string key, Str def = null)
		{
			return GameConfig.GetStr(Str.create(key), def);
		}

		/// <summary>
		/// The fallback is never null, because a null def is replaced by Str.Empty. Callers can
		/// therefore skip a null check on a miss.
		/// </summary>
		public static Str GetStr(Str key, Str def = null)
		{
			bool flag = !_strHashMap.ContainsKey(key);
			Str result;
			if (flag)
			{
				Logger logger = GameContext.GetLogger(LogLevel.debug);
				logger?.Log("red", "Can't find Str constant by key: " + key, Array.Empty<object>());
				if (def == null)
				{
					result = ni.utils.str.Str.Empty;
				}
				else
				{
					result = def;
				}
			}
			else
			{
				result = _strHashMap[key];
			}
			return result;
		}

		public static bool TryGetInt(string key, out int variable, int def = 0)
		{
			return GameConfig.TryGetInt(Str.create(key), out variable, def);
		}

		/// <summary>
		/// Same lookup as GetInt, but it reports the outcome. On a miss it sets variable to def and
		/// returns false, so a caller can tell an absent key from a stored value that happens to
		/// equal def.
		/// </summary>
		public static bool TryGetInt(Str key, out int variable, int def = 0)
		{
			bool flag = !_intHashMap.ContainsKey(key);
			bool result;
			if (flag)
			{
				Logger logger = GameContext.GetLogger(LogLevel.debug);
				logger?.Log("red", "Can't find int constant by key:" + key, Array.Empty<object>());
				variable = def;
				result = false;
			}
			else
			{
				variable = _intHashMap[key];
				result = true;
			}
			return result;
		}

		public static bool TryGetFloat(string key, out float variable, float def = 0f)
		{
			return GameConfig.TryGetFloat(Str.create(key), out variable, def);
		}

		/// <summary>
		/// Follows TryGetInt over _floatHashMap: on a miss variable is def and the result is false.
		/// </summary>
		public static bool TryGetFloat(Str key, out float variable, float def = 0f)
		{
			bool flag = !_floatHashMap.ContainsKey(key);
			bool result;
			if (flag)
			{
				Logger logger = GameContext.GetLogger(LogLevel.debug);
				logger?.Log("red", "Can't find float constant by key: " + key, Array.Empty<object>());
				variable = def;
				result = false;
			}
			else
			{
				variable = _floatHashMap[key];
				result = true;
			}
			return result;
		}

		public static bool TryGetBool(string key, out bool variable, bool def = false)
		{
			return GameConfig.TryGetBool(Str.create(key), out variable, def);
		}

		/// <summary>
		/// Follows TryGetInt over _boolHashMap: on a miss variable is def and the result is false.
		/// </summary>
		public static bool TryGetBool(Str key, out bool variable, bool def = false)
		{
			bool flag = !_boolHashMap.ContainsKey(key);
			bool result;
			if (flag)
			{
				Logger logger = GameContext.GetLogger(LogLevel.debug);
				logger?.Log("red", "Can't find bool constant by key: " + key, Array.Empty<object>());
				variable = def;
				result = false;
			}
			else
			{
				variable = _boolHashMap[key];
				result = true;
			}
			return result;
		}

		public static bool TryGetStr(string key, out Str variable, Str def = null)
		{
			return GameConfig.TryGetStr(Str.create(key), out variable, def);
		}

		/// <summary>
		/// On a miss, variable becomes def, or Str.Empty when def is null, and the result is false.
		/// On a hit it returns true with the cached Str.
		/// </summary>
		public static bool TryGetStr(Str key, out Str variable, Str def = null)
		{
			bool flag = !_strHashMap.ContainsKey(key);
			bool result;
			if (flag)
			{
				Logger logger = GameContext.GetLogger(LogLevel.debug);
				logger?.Log("red", "Can't find Str constant by key: " + key, Array.Empty<object>());
				if (def == null)
				{
					variable = ni.utils.str.Str.Empty;
				}
				else
				{
					variable = def;
				}
				result = false;
			}
			else
			{
				variable = _strHashMap[key];
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Filled only by ReadInt, and no code here removes entries. It holds the int keys present
		/// in the file, including keys whose values failed to parse.
		/// </summary>
		private static readonly HashMap<ni.utils.str.Str, int> _intHashMap = 
			new HashMap<ni.utils.str.Str, int>(false, "");

		/// <summary>
		/// Filled only by ReadFloat, with the same rule: present keys are cached even when their
		/// value failed to parse.
		/// </summary>
		private static readonly HashMap<ni.utils.str.Str, float> _floatHashMap = 
			new HashMap<ni.utils.str.Str, float>(false, "");

		/// <summary>
		/// Filled only by ReadBool. A key is added only after bool.Parse succeeds.
		/// </summary>
		private static readonly HashMap<ni.utils.str.Str, bool> _boolHashMap = 
			new HashMap<ni.utils.str.Str, bool>(false, "");

		/// <summary>
		/// Filled only by ReadStr with each present value wrapped by Str.create.
		/// </summary>
		private static readonly HashMap<ni.utils.str.Str, ni.utils.str.Str> _strHashMap = 
			new HashMap<ni.utils.str.Str, ni.utils.str.Str>(false, "");

		/// <summary>
		/// Backing values for the named accessors. Each field is written only by LoadConfig and
		/// stays at its type default until that runs.
		/// </summary>
		private static float _booster_boat_jobspeed;

		private static int _boosterWorkerRunspeedAmuletTime;

		private static float _CharacterSpeed;

		private static int _TimeoutBuildingIncome;

		private static float _booster_worker_jobspeed;

		private static float _booster_worker_runspeed;

		private static float _booster_productionspeed_amulet;

		private static int _boosterProduceAmuletTime;

		private static float _booster_vehicle_runspeed;

		private static float _booster_runspeed;

		private static int _boosterWorkerJobspeedAmuletTime;

		private static float _booster_productionspeed;

		private static float _booster_helicopter_runspeed;

		private static int _achieveTooltipOffsetY;

		private static int _boosterLevelupAmuletTime;

		private static int _boosterWorkerAddAmuletTime;

		private static float _booster_helicopter_jobspeed;

		private static int _startHiredWorkersCount;

		private static int _booster_worker_add;

		private static int _NewbieMode3StarsExtraTime;

		private static float _HeliFlyToShopSpeed;

		private static int _boosterRunspeedAmuletTime;

		private static int _WorkerIdleTimeAfterJob;

		private static int _boosterStoneAmuletTime;

		private static int _boosterJobspeedAmuletTime;

		private static float _booster_jobspeed;

		private static int _startResearchPointCount;

		private static bool _ShowLevelGuides;

		private static int _boostersCount;

		private static float _booster_worker_jobspeed_amulet;

		private static int _maxInventoryButtonsCount;

		private static Str _WorkerMAName;

		private static int _maxWorkerIconsToShow;

		private static int _LevelCompletedEventDelay;

		private static int _booster_worker_add_amulet;

		private static float _booster_runspeed_amulet;

		private static Str _comment;

		private static float _booster_vehicle_jobspeed;

		private static float _booster_jobspeed_amulet;

		private static int _boosterProductionspeedAmuletTime;

		private static float _HelicopterSpeed;

		private static int _startCoinsCount;

		private static int _boosterGatherAmuletTime;

		private static int _boosterVerticalProgressbarTime;

		private static float _booster_worker_runspeed_amulet;

		private static int _timeToHideAchievePopup;

		private static int _boosterWoodAmuletTime;

		private static float _booster_boat_runspeed;

		private static int _boosterHorizontalProgressbarTime;

		private static float _WorkerSpeed;
	}
}
