/*
 * Describes one achievement loaded from JSON: id, optional level restriction, localization keys,
 * icons, completion flag and a Trigger on the LogicManager passed in. unSerialize sets the fields,
 * configures the trigger from the nested trigger object and then hands it the id as parameter;
 * startListen and stopListen just forward to the trigger.
 */
using System.Collections.Generic;
using App;
using ni.game.logic;
using ni.serialization;
using ni.utils.calc;
using ni.utils.str;

namespace ni.game.achievements
{
    public class Achieve : ISerializable
    {
        private readonly Trigger myTrigger;
        private int myId;
        private int myLevelNum;
        private string myNameKey;
        private string myDescriptionKey;
        private Str myIcon;
        private Str mySmallIcon;

        private bool myIsCompleted;

        public Achieve(LogicManager logicManager)
        {
            myTrigger = new Trigger(logicManager, false, false);
        }

        public void setCompleted(bool isCompleted)
        {
            myIsCompleted = isCompleted;
        }

        public bool getCompleted()
        {
            return myIsCompleted;
        }

        public int getId()
        {
            return myId;
        }

        public bool isBlockedByLevelNum(int levelNum)
        {
            // Level number 0 means the achievement applies on every level; otherwise it is blocked
            // everywhere but its own level, e.g. myLevelNum 3 is blocked for level 5 and open for
            // level 3.
            if(myLevelNum == 0)
                return false;
            return myLevelNum != levelNum;
        }

        public string getNameKey()
        {
            return myNameKey;
        }

        public string getDescriptionKey()
        {
            return myDescriptionKey;
        }

        public Str getIcon()
        {
            return myIcon;
        }

        public void startListen()
        {
            myTrigger.startListen();
        }

        public void stopListen()
        {
            myTrigger.stopListen();
        }

        public void serialize(JsonSerializer serializer)
        {
        }

        public void unSerialize(JsonSerializer serializer)
        {
            myId = serializer.getInt("id");
            myLevelNum = serializer.getInt("levelNum");
            myNameKey = serializer.getString("nameKey");
            myDescriptionKey = serializer.getString("descriptionKey");
            myIcon = serializer.getStr("icon");
            mySmallIcon = serializer.getStr("smallIcon");

            myTrigger.unSerialize(serializer.getObject("trigger"));
            myTrigger.setParameter(myId);
        }

        public Str getSmallIcon()
        {
            return mySmallIcon;
        }

        public string getProgressText()
        {
            // Progress is defined only for an AND condition; any other condition type yields an
            // empty string.
            if (myTrigger.getCondition() is not AndCondition condition)
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "Это не AndCondition");
                return string.Empty;
            }
            
            List<ICalcCondition> conditions = condition.getConditions();
            if (conditions.Count == 0)
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "Нету указанных переменных");
                return string.Empty;
            }

            float total = 0f;
            float cur = 0f;
            UserProfileManager userProfile = GameContext.userProfile;
            for (int i = conditions.Count - 1; i >= 0; i--)
            {
                // Each sub-condition adds its target value to the total and the profile float
                // achieve_<variable name> to the current count; with targets 10 and 5 and stored 3
                // and 2, the string is built from 5 and 15.
                CalcVar calcVar = conditions[i].getCalcVar();
                total += conditions[i].getValue();
                cur += userProfile.GetFloat("achieve_" + calcVar.getName());
            }
            // A completed achievement reports total over total regardless of the stored counts.
            if(myIsCompleted)
                return StringUtils.getStatusString(total, total, '/');
            return StringUtils.getStatusString(cur, total, '/');
        }
    }
}
