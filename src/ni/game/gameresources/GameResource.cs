/*
 * Wraps one game resource: a name, up to two icons and a CalcVar registered in
 * GameContext.logicManager, float when the type is float and int otherwise. It also registers an
 * int counter global.<name>.incremented.counter tagged clearAfterLevelLoading that sums increases
 * of the resource; AchieveManager mirrors that counter and lowers it on refunds. Loading from JSON
 * always creates the counter, the constructor only when asked to.
 */
using App;
using ni.game.logic;
using ni.serialization;
using ni.utils.calc;
using ni.utils.str;

namespace ni.game.gameresources
{
    public class GameResource : ISerializable
    {
        public static readonly Str str_clearAfterLevelLoading = Str.create("clearAfterLevelLoading");

        private static readonly Str str_float = Str.create("float");
        private static readonly Str str_workers = Str.create("workers");

        private Str myName;
        private Str myIcon;
        private Str myIcon2;

        private CalcVar myCalcVar;
        private CalcVar myCalcVarIncremented;

        public GameResource()
        {
        }

        public GameResource(Str name, Str tag, Str icon = null, Str icon2 = null, Str type = null, bool withIncrementedVars = false)
        {
            myName = name;
            myIcon = icon;
            myIcon2 = icon2;
            // Any type other than float, including null, creates an int variable.
            if (type != null && type == str_float)
            {
                myCalcVar = GameContext.logicManager.addVariableFloat(myName, tag);
            }
            else
            {
                myCalcVar = GameContext.logicManager.addVariableInt(myName, tag);
            }

            if (withIncrementedVars)
                setupIncrementedCalcVar();
        }

        public void serialize(JsonSerializer serializer)
        {
        }

        public void unSerialize(JsonSerializer serializer)
        {
            myName = serializer.getStr("name");
            myIcon = serializer.getStr("icon");
            myIcon2 = serializer.getStr("icon2");
            Str type = serializer.getStr("type");
            Str tag = serializer.getStr("tag");
            if (type == str_float)
            {
                // The JSON default value becomes the variable's initial value.
                myCalcVar = GameContext.logicManager.addVariableFloat(myName, tag, serializer.getFloat("default"));
            }
            else
            {
                myCalcVar = GameContext.logicManager.addVariableInt(myName, tag, serializer.getInt("default"));
            }
            setupIncrementedCalcVar();
        }

        void setupIncrementedCalcVar()
        {
            myCalcVarIncremented = GameContext.logicManager.addVariableInt(Str.create("global." + myCalcVar.getName().String + ".incremented.counter"), str_clearAfterLevelLoading, 0);
            // The workers resource still gets its counter but no listener, so that counter is
            // never fed from here.
            if(myCalcVar.getName() != str_workers)
                myCalcVar.addValueListener(setValueListener);
        }

        public void setValueListener(CalcVar calcVar, float oldValue, float newValue)
        {
            // Only increases count: 3 to 8 adds 5, while 8 to 2 adds nothing.
            float increase = newValue - oldValue;
            if (increase > 0)
            {
                myCalcVarIncremented.inc(increase);
            } 
        }

        public Str getName()
        {
            return myName;
        }

        public Str getIcon()
        {
            // Falls back to the resource name when no icon is set.
            if (!Str.isNullOrEmpty(myIcon))
                return myIcon;
            return myName;
        }

        public Str getIcon2()
        {
            return myIcon2;
        }

        public CalcVar getValue()
        {
            return myCalcVar;
        }
    }
}
