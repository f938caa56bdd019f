/*
 * Implements a script step that retries a search every tick until it succeeds or a timeout
 * elapses. Subclasses supply the search through tryFinding. execute returns true when the step is
 * finished and false to be called again. While searching, elapsed time accumulates across ticks,
 * and the timeout path either jumps to a label or logs a failure; both reset the counter through
 * clear.
 */
using ni.serialization;
using ni.utils.math;

namespace ni.manuscript.expressions.functions.searchfunctions
{
    public class FindExpression : BinaryFunctionExpression
    {
        protected string myGoto;
        protected string myTimeout;
        protected float myTimeoutFloat;
        protected float myCurrentTimeout;

        public FindExpression(string command) : base(command) { }

        public override IManuscriptExpression clone()
        {
            // The elapsed counter is not copied, so a clone starts from zero.
            FindExpression clone = (FindExpression) base.clone();
            clone.myGoto = myGoto;
            clone.myTimeout = myTimeout;
            clone.myTimeoutFloat = myTimeoutFloat;

            return clone;
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);

            // Raw strings are written only when set, so unSerialize reads the same text back.
            if (!string.IsNullOrEmpty(myGoto))
                serializer.add("goto", myGoto);
            if (!string.IsNullOrEmpty(myTimeout))
                serializer.add("timeout", myTimeout);
        }
        
        public override void unSerialize(JsonSerializer serializer)
        {
            myGoto = serializer.getString("goto", "");
            myTimeout = serializer.getString("timeout", "");
            // The timeout is given in milliseconds and stored in seconds, so "2500" becomes 2.5;
            // an empty value or "-1" yields float.MaxValue, so the step does not time out.
            if (string.IsNullOrEmpty(myTimeout) || myTimeout == "-1")
                myTimeoutFloat = float.MaxValue;
            else 
                myTimeoutFloat = NIMathUtils.ParseToFloat(myTimeout) / 1000f;
            base.unSerialize(serializer);
        }

        public override bool execute(Manuscript script, float deltaTime)
        {
            if (tryFinding(script))
                return true;

            return applyDeltaTime(script, deltaTime);
        }

        protected virtual bool tryFinding(Manuscript script)
        {
            App.GameContext.GetLogger(App.LogLevel.manuscript)?.Log("red", "You're not supposed to be here");
            return false;
        }

        private bool applyDeltaTime(Manuscript script, float deltaTime)
        {
            myCurrentTimeout += deltaTime;
            if (myCurrentTimeout >= myTimeoutFloat)
            {
                // myGoto names a script variable whose value is the target label, and the result
                // of gotoLabel becomes this step's result.
                if (!string.IsNullOrEmpty(myGoto))
                {
                    var gotoLabel = script.getVar(myGoto);
                    clear();
                    return script.gotoLabel(gotoLabel.getValue());
                }
                // Without a goto, the step logs the value of myVar1 and reports itself finished.
                logFindFailure(script.getVar(myVar1).getValue());
                clear();
                return true;
            }
            
            return false;
        }

        protected virtual void logFindFailure(string varName)
        {
            App.GameContext.GetLogger(App.LogLevel.manuscript)?.Log("red", "FindByNameExpression: cannot find object by name - " + varName);
        }

        public override void clear()
        {
            base.clear();
            myCurrentTimeout = 0;
        }
    }
}
