/*
 * Loads the worker training, research and base guide configuration tables from JSON and keeps them
 * in static maps keyed by type. loadFromFiles clears the global resource title map, runs the base
 * loading, rebuilds each table, then registers integer logic variables with a starting value of 0.
 * While research entries are read, each entry that names a variable is also recorded as a global
 * resource, so its title can be looked up later through getGlobalResourceTitle.
 */
using System;
using System.Collections.Generic;
using ni.utils.str;
using rescueteam.utils;
using ni.serialization;
using ni.core;
using UnityEngine;
using ni.game.logic;
using ni.utils.debug;
using App;
using Collections;

namespace rescueteam
{
    public class RescueTeamGameDataModel : DataModel
    {
        /// <summary>
        /// Each short path is paired with the full path of the same table in the
        /// createJsonFromPaths calls below.
        /// </summary>
        private static readonly Str trainWorkersShortPath = Str.create("Config/TrainWorkers");
        private static readonly Str researchsShortPath = Str.create("Config/Research");
        private static readonly Str baseShortPath = Str.create("Config/GuideForBase");
        private const string trainWorkersFullPath = "Assets/DontCommit/Resources/Common/Config/TrainWorkers.txt";
        private const string researchFullPath = "Assets/DontCommit/Resources/Common/Config/Research.txt";
        private const string baseGuideFullPath = "Assets/DontCommit/Resources/Common/Config/GuideForBase.txt";

        /// <summary>
        /// Static, so every instance of the model shares these tables; the readers clear and refill
        /// them, and the getters add empty lists for types that have no entries.
        /// </summary>
        private static readonly HashMap<ResearchType, List<ResearchData>> allResearchData = new HashMap<ResearchType, List<ResearchData>>(true, "");
        private static readonly HashMap<GuideForBaseTabType, List<GuideForBase>> allGuideForBase = new HashMap<GuideForBaseTabType, List<GuideForBase>>(true, "");

        /// <summary>
        /// Maps a resource variable name to its name and title; filled while research data is read
        /// and through addGlobalResourceNameTitleEntry.
        /// </summary>
        private static readonly HashMap<Str, GlobalResource> myGlobalResourceNameTitleMap = new HashMap<Str, GlobalResource>(true, "");

        public class GlobalResource
        {
            public Str myName;
            public Str myTitle;

            public GlobalResource(Str name, Str title)
            {
                myName = name;
                myTitle = title;
            }
        }

        /// <summary>
        /// Clearing the title map first drops titles from an earlier load before research data
        /// registers them again. Three variables go to the global logic manager and three to the
        /// level logic manager.
        /// </summary>
        public override void loadFromFiles()
        {
            myGlobalResourceNameTitleMap.Clear();
            base.loadFromFiles();
            readTrainWorkersData();
            readResearchData();
            readGuideForBase();

            GameContext.globalLogicManager.addVariableInt(ni.game.logic.SystemStrings.str_lastLevelNum, Str.Empty, 0);
            GameContext.logicManager.addVariableInt(ni.game.logic.SystemStrings.str_lastLevelTime, Str.Empty, 0);
            GameContext.logicManager.addVariableInt(ni.game.logic.SystemStrings.str_lastLevelBestTime, Str.Empty, 0);
            GameContext.globalLogicManager.addVariableInt(ni.game.logic.SystemStrings.str_gameplayModeIndex, Str.Empty, 0);
            GameContext.globalLogicManager.addVariableInt(ni.game.logic.SystemStrings.str_extraModeFlag, Str.Empty, 0);
            GameContext.logicManager.addVariableInt(RescueTeamStrings.str_lastShopPoints, Str.Empty, 0);
        }

        /// <summary>
        /// A name that was never registered logs an error and yields null.
        /// </summary>
        public Str getGlobalResourceTitle(Str name)
        {
            if (myGlobalResourceNameTitleMap.ContainsKey(name))
                return myGlobalResourceNameTitleMap[name].myTitle;

            Debug.LogError("Unlnown global res name: " + name);
            return null;
        }

        public void addGlobalResourceNameTitleEntry(Str name, Str title)
        {
            myGlobalResourceNameTitleMap.Put(name, new GlobalResource(name, title));
        }

        /// <summary>
        /// When the table holds no list for the type, an empty list is stored and returned, so
        /// later calls for that type get the same list.
        /// </summary>
        public List<ResearchData> getResearchData(ResearchType type)
        {
            List<ResearchData> ret = allResearchData[type];
            if (ret == null)
            {
                ret = new List<ResearchData>();
                allResearchData.Put(type, ret);
            }

            return ret;
        }

        /// <summary>
        /// Same lazy empty-list rule as getResearchData, applied to guide entries.
        /// </summary>
        public List<GuideForBase> getGuideForBase(GuideForBaseTabType type)
        {
            List<GuideForBase> ret = allGuideForBase[type];
            if (ret == null)
            {
                ret = new List<GuideForBase>();
                allGuideForBase.Put(type, ret);
            }

            return ret;
        }

        /// <summary>
        /// Worker data is cleared before parsing, so a missing file leaves it empty rather than
        /// holding an earlier load. Entries without a specialization are logged as errors and
        /// skipped; a missing workerType falls back to People.
        /// </summary>
        private void readTrainWorkersData()
        {
            TrainWorkersData.clearData();
            JsonSerializer rootJson = createJsonFromPaths(trainWorkersFullPath, trainWorkersShortPath);
            if (rootJson == null)
                return;

            JsonSerializer.Array jsonDataArray = rootJson.getJsonSerializerArray("trainWorkersData");
            for (int i = 0; i < jsonDataArray.size(); ++i)
            {
                JsonSerializer jWorker = jsonDataArray.getItem(i);
                if (Str.isNullOrEmpty(jWorker.getStr("specialization")))
                {
                    GameContext.GetLogger(LogLevel.error)?.Log("Внимание, обязательно должна быть специализация у рабочего");
                    continue;
                }
                TrainWorkersData.loadTrainWorkersData(jWorker, jWorker.getEnum<WorkerType>("workerType", WorkerType.People));
            }
        }

        /// <summary>
        /// Entries are grouped by their type in file order, creating each type's list on first use.
        /// </summary>
        private void readGuideForBase()
        {
            allGuideForBase.Clear();
            JsonSerializer rootJson = createJsonFromPaths(baseGuideFullPath, baseShortPath);
            if (rootJson == null)
                return;

            JsonSerializer.Array jsonDataArray = rootJson.getJsonSerializerArray("guideForBaseData");
            for (int i = 0; i < jsonDataArray.size(); ++i)
            {
                GuideForBase data = new GuideForBase(jsonDataArray.getItem(i));
                List<GuideForBase> list = allGuideForBase[data.myType];
                if (list == null)
                {
                    list = new List<GuideForBase>();
                    allGuideForBase.Put(data.myType, list);
                }
                list.Add(data);
            }
        }

        /// <summary>
        /// Like readGuideForBase, but an entry with a variable name is also registered as a global
        /// resource with the entry's name as title; the boot manager's model writes into the same
        /// static map.
        /// </summary>
        private void readResearchData()
        {
            allResearchData.Clear();
            JsonSerializer rootJson = createJsonFromPaths(researchFullPath, researchsShortPath);
            if (rootJson == null)
                return;

            JsonSerializer.Array jsonDataArray = rootJson.getJsonSerializerArray("allResearch");
            for (int i = 0; i < jsonDataArray.size(); ++i)
            {
                ResearchData rData = new ResearchData(jsonDataArray.getItem(i));
                List<ResearchData>list = allResearchData[rData.myType];
                if (list == null)
                {
                    list = new List<ResearchData>();
                    allResearchData.Put(rData.myType, list);
                }
                if (!Str.isNullOrEmpty(rData.myVarName))
                    GameContext.GetBootManager().getGameDataModel<RescueTeamGameDataModel>().addGlobalResourceNameTitleEntry(rData.myVarName, rData.myName);

                list.Add(rData);
            }
        }
    }
}
