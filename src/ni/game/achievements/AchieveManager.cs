/*
 * Keeps achievement state in static fields: a private LogicManager of userprofile.* mirror
 * variables, the loaded achievements, listener holders linking game variables to their mirrors,
 * and a queue of achievements waiting to be shown. loadConfig rebuilds all of it: it mirrors every
 * variable of GameContext.logicManager, restoring values from the user profile for the given
 * gameplay mode, then loads achievement definitions. Mirrors gain only the positive changes of
 * their sources, so drops in a source never lower them. reset reloads mirrors and completion flags
 * from the profile, startListen and stopListen toggle triggers and a refund listener, and save
 * writes mirrors and completions back under the same mode-prefixed keys.
 */
using System.Collections.Generic;
using App;
using Lifecycle;
using ni.events;
using ni.game.gameresources.events;
using ni.game.logic;
using ni.game.logic.workqueue;
using ni.serialization;
using ni.utils.calc;
using ni.utils.str;
using UnityEngine;

namespace ni.game.achievements
{
    public static class AchieveManager
    {
        private static LogicManager myLogicManager = new();
        private static List<Achieve> myAchievements = new();
        private static readonly List<ListenerHolder> myHolders = new();
        private static readonly Queue<Achieve> showAchievesQueue = new();

        private static readonly string strConfigAchievements = "Assets/DontCommit/Resources/Common/Config/Achievements.txt";
        private static readonly Str achievementsShortPath = Str.create("Config/Achievements");

        /// <summary>
        /// Forwards increases of one game variable into its mirror; removal of the value listener
        /// is registered as a destroy handler of the hook.
        /// </summary>
        public class ListenerHolder : DestroyableHook
        {
            public readonly CalcVar myDestVar;

            public ListenerHolder(CalcVar srcVar, CalcVar destVar) : base(null)
            {
                myDestVar = destVar;
                var id = srcVar.addValueListener(setValueListener);
                addHandler(() =>
                {
                    srcVar.removeValueListener(id);
                });
            }
            
            public void setValueListener(CalcVar calcVar, float oldValue, float newValue)
            {
                // Only positive deltas are added: a change from 10 to 14 adds 4 to the mirror,
                // while 14 to 9 leaves it unchanged.
                float increase = newValue - oldValue;
                if (increase > 0)
                {
                    myDestVar.inc(increase);
                }
            }

            public void _reset(string currGameplayMode)
            {
                // The profile key is the mode, an underscore and the mirror name, e.g. mode story
                // and mirror userprofile.gold give story_userprofile.gold, matching what
                // loadConfig reads and _save writes.
                float value = GameContext.userProfile.GetFloat(currGameplayMode + "_" + myDestVar.getName());
                myDestVar.setValue(value);
            }
        }
        
        public static Achieve getAchieveToShow()
        {
            // Returns null and logs an error when nothing is queued; check isShowQueueEmpty before
            // calling.
            if (showAchievesQueue.Count > 0)
                return showAchievesQueue.Dequeue();
            else
                GameContext.GetLogger(LogLevel.error)?.Log("red", "Queue to show is empty!");
            
            return null;
        }

        public static bool isShowQueueEmpty() => showAchievesQueue.Count == 0;

        public static void loadConfig(string currGameplayMode)
        {
            // Repeated calls build fresh collections and a fresh mirror manager.
            myHolders.Clear();
            myLogicManager = new LogicManager();
            myAchievements = new List<Achieve>();
            
            List<CalcVar> variables = GameContext.logicManager.getVariables();
            for (int i = 0; i < variables.Count; i++)
            {
                // Each game variable X gets a float mirror userprofile.X, initialised from the
                // profile under mode_userprofile.X.
                Str userProfileVariableName = Str.create("userprofile." + variables[i].getName());
                myLogicManager.addVariableFloat(userProfileVariableName, Str.Empty, GameContext.userProfile.GetFloat(currGameplayMode + "_" + userProfileVariableName));
                myHolders.Add(new ListenerHolder(variables[i], myLogicManager.tryGetVariable(userProfileVariableName)));
            }

            if (ConfigConstants.AchievesAllowed())
            {
                // The editor asset path is tried first; when it yields no serializer, the common
                // text file Config/Achievements is used, and with neither nothing is loaded.
                JsonSerializer jsonSerializer = JsonSerializer.create(strConfigAchievements, true);
                if (jsonSerializer == null)
                    jsonSerializer = JsonSerializer.createFromCommonTextFile(achievementsShortPath);
                if (jsonSerializer != null)
                {
                    var array = jsonSerializer.getJsonSerializerArray("achievements");
                    if (array != null)
                    {
                        for (int i = 0; i < array.size(); i++)
                        {
                            JsonSerializer item = array.getItem(i);
                            Achieve achieve;
                            // Achievements with a nonzero levelNum trigger on the live game
                            // variables of GameContext.logicManager, the others on the accumulated
                            // userprofile mirrors.
                            if (item.getInt("levelNum", 0) != 0)
                                achieve = new Achieve(GameContext.logicManager);
                            else
                                achieve = new Achieve(myLogicManager);
                            achieve.unSerialize(item);
                            myAchievements.Add(achieve);
                        }
                    }
                }
            }
        }

        public static int getAchievesCount()
        {
            return myAchievements.Count;
        }
        
        public static int getCompletedAchievesCount()
        {
            int counter = 0;
            for (int i = 0; i < myAchievements.Count; i++)
            {
                if (myAchievements[i].getCompleted())
                    counter++;
            }

            return counter;
        }
        
        public static Achieve getAchieve(int achieveId)
        {
            for (int i = 0; i < myAchievements.Count; i++)
            {
                if (myAchievements[i].getId() == achieveId)
                    return myAchievements[i];
            }

            return null;
        }
        
        public static void reset(string currGameplayMode)
        {
            for (int i = 0; i < myHolders.Count; i++)
            {
                myHolders[i]._reset(currGameplayMode);
            }

            for (int i = 0; i < myAchievements.Count; i++)
            {
                // Completion is read from the key mode_ACHIEVE_COMPLETED_id, e.g.
                // story_ACHIEVE_COMPLETED_7.
                myAchievements[i].setCompleted(
                    GameContext.userProfile.GetBool(currGameplayMode + $"_ACHIEVE_COMPLETED_" + myAchievements[i].getId()));
            }
        }
        
        public static void setAchieveCompleted(int achieveId, bool isCompleted)
        {
            for (int i = 0; i < myAchievements.Count; i++)
            {
                Achieve achieve = myAchievements[i];
                if (achieve.getId() == achieveId)
                {
                    achieve.setCompleted(isCompleted);

                    // Only completion queues a notification; each call with true enqueues the
                    // achievement again and fires the showAchieveWindow action, even if it was
                    // already completed.
                    if(!isCompleted)
                        break;
                    
                    showAchievesQueue.Enqueue(achieve);
                    GameContext.eventRouter.fireEvent(new ActionEvent("showAchieveWindow"));
                    break;
                }
            }
        }

        public static void reduceAchieveCounter(Str str, float value)
        {
            // Targets the mirror of the counter GameResource keeps per resource, e.g. resource
            // gold gives userprofile.global.gold.incremented.counter, and lowers it by the
            // refunded amount.
            Str variableName = Str.create("userprofile.global." + str + ".incremented.counter");
            for (var i = 0; i < myHolders.Count; i++)
            {
                ListenerHolder holder = myHolders[i];
                if (holder.myDestVar.getName() == variableName)
                {
                    holder.myDestVar.dec(value);
                }
            }
        }

        private static IListenerHolder myRefundCostListenerHolder;
        public static void startListen(int levelNum)
        {
            for (int i = 0; i < myAchievements.Count; i++)
            {
                // Achievements for another level or already completed are not started.
                if(myAchievements[i].isBlockedByLevelNum(levelNum))
                    continue;
                if(myAchievements[i].getCompleted())
                    continue;
                
                myAchievements[i].startListen();
            }
            // The refund listener is registered once; later calls keep the existing holder until
            // stopListen clears it.
            if (myRefundCostListenerHolder == null)
            {
                myRefundCostListenerHolder = GameContext.eventRouter.registerListener<RefundCostEvent>((evt) =>
                {
                    for (int i = 0; i < evt.RESOURCES.Count; i++)
                    {
                        CalcVar calcVar = evt.RESOURCES[i];
                        // Each refunded resource variable lowers its accumulated counter by that
                        // variable's current value.
                        reduceAchieveCounter(calcVar.getName(), calcVar.getValue());
                    }
                });
            }
        }

        public static void stopListen()
        {
            for (int i = 0; i < myAchievements.Count; i++)
            {
                // All triggers are stopped, including those startListen skipped.
                myAchievements[i].stopListen();
            }

            if (myRefundCostListenerHolder != null)
            {
                myRefundCostListenerHolder.unlisten();
                myRefundCostListenerHolder = null;
            }
        }

        public static void save(string currGameplayMode)
        {
            // The write is scheduled through GameContext.asyncProcessor instead of running inline.
            GameContext.asyncProcessor.Schedule(0, () => {
                _save(currGameplayMode);
            }, "AchieveManager._save");
        }
        
        private static void _save(string currGameplayMode)
        {
            List<CalcVar> variables = myLogicManager.getVariables();
            for (int i = 0; i < variables.Count; i++)
            {
                float value = variables[i].getValue();
                // Zero mirrors are skipped, so no key is written for them.
                if(value == 0)
                    continue;
                GameContext.userProfile.SetFloat(currGameplayMode + "_" + variables[i].getName(), value);
            }
            
            for (int i = 0; i < myAchievements.Count; i++)
            {
                // Only completed achievements are written, always as true.
                if(!myAchievements[i].getCompleted())
                    continue;
                GameContext.userProfile.SetBool(currGameplayMode + $"_ACHIEVE_COMPLETED_" + myAchievements[i].getId(), true);
            }
        }
    }
}
