/*
 * Named store of calculation variables, with a second index that groups them by tag. Variables are
 * created once by name. Later add calls return the existing variable and ignore the new value and
 * tag. Most reads go through getVariable, which creates a missing variable with a warning instead
 * of failing, while the setters index the map directly. Rules are built by resolving their source
 * and target names through the same lookup, so building a rule can also create variables.
 */
using System.Collections.Generic;
using Animation2;
using ni.utils.calc;
using ni.utils.str;
using UnityEngine;

namespace ni.game.logic
{
public class LogicManager
{
    /// <summary>
    /// Carries the name of the variable that could not be found.
    /// </summary>
    public class VariableNotFoundException : GameDataException
    {
        public Str myVarName;

        public VariableNotFoundException(Str varName)
            : base("Variable not found: " + varName.String)
        {
            myVarName = varName;
        }
    }

    private readonly Dictionary<Str, CalcVar> myVariables = new Dictionary<Str, CalcVar>();
    /// <summary>
    /// Maps a tag to the variables registered under it. A variable sits under only the tag given
    /// when it was first created.
    /// </summary>
    private readonly Dictionary<Str, Dictionary<Str, CalcVar>> myVariablesByTags = new Dictionary<Str, Dictionary<Str, CalcVar>>();
    private readonly static Str stub = Str.create("stub");
    /// <summary>
    /// Target used by rules that name no target. It is not in either map, so clearAll leaves it
    /// alone.
    /// </summary>
    private readonly CalcVar myStubVar = new CalcVar(stub, 0, 0, null);

    private void addVariableByTag(Str tag, CalcVar calcVar)
    {
        Dictionary<Str, CalcVar> valByTag;
        if (myVariablesByTags.ContainsKey(tag))
        {
            valByTag = myVariablesByTags[tag];
        }
        else
        {
            valByTag = new Dictionary<Str, CalcVar>();
            myVariablesByTags.Add(tag, valByTag);
        }
        // Dictionary.Add throws if the name is already under this tag. The add methods call this
        // only for newly created variables, so that cannot happen from them.
        valByTag.Add(calcVar.getName(), calcVar);
    }

    public ni.utils.calc.CalcVar addVariableInt(ni.utils.str.Str name, ni.utils.str.Str tag, int value = 0)
    {
        CalcVar oldVar;
        // If the name exists, the existing variable is returned, and the given value and tag are
        // ignored.
        myVariables.TryGetValue(name, out oldVar);
        if (oldVar == null)
        {
            oldVar = new CalcVar(name, value, value, null);
            myVariables.Add(name, oldVar);
            addVariableByTag(tag, oldVar);
        }
        return oldVar;
    }

    public ni.utils.calc.CalcVar addVariableFloat(ni.utils.str.Str name, ni.utils.str.Str tag, float value = 0f)
    {
        CalcVar oldVar;
        myVariables.TryGetValue(name, out oldVar);
        if (oldVar == null)
        {
            oldVar = new CalcVar(name, value, value, null);
            myVariables.Add(name, oldVar);
            addVariableByTag(tag, oldVar);
        }
        return oldVar;
    }

    public void setVariableValue(ni.utils.str.Str name, int value)
    {
        // A missing name makes the dictionary indexer throw KeyNotFoundException; these setters do
        // not create the variable.
        myVariables[name].setValue(value);
    }

    public void setVariableValue(ni.utils.str.Str name, float value)
    {
        myVariables[name].setValue(value);
    }

    public bool getVariableValueAsInt(ni.utils.str.Str varName, out int value, int defaultValue = 0)
    {
        // This overload reports a missing variable by returning false with the default value, and
        // creates nothing.
        if (!myVariables.ContainsKey(varName))
        {
            value = defaultValue;
            return false;
        }
        // The float value is truncated toward zero by the cast, so 2.9 becomes 2.
        value = (int) getVariable(varName, defaultValue).getValue();
        return true;
    }

    public bool getVariableValueAsFloat(ni.utils.str.Str varName, out float value, float defaultValue = 0)
    {
        if (!myVariables.ContainsKey(varName))
        {
            value = defaultValue;
            return false;
        }
        value = getVariable(varName, defaultValue).getValue();
        return true;
    }
    
    public int getVariableValueAsInt(ni.utils.str.Str varName, int defaultValue = 0)
    {
        // Unlike the out overload, this creates a missing variable holding the default value.
        return (int)getVariable(varName, defaultValue).getValue();
    }

    public float getVariableValueAsFloat(ni.utils.str.Str varName, float defaultValue = 0)
    {
        return getVariable(varName, defaultValue).getValue();
    }

    public System.IComparable getVariableDefaultValue(ni.utils.str.Str name)
    {
        return getVariable(name).getDefaultValue();
    }

    public System.IComparable getVariableValue(ni.utils.str.Str name)
    {
        return getVariable(name).getValue();
    }

    public CalcVar tryGetVariable(ni.utils.str.Str name)
    {
        CalcVar value;
        myVariables.TryGetValue(name, out value);
        return value;
    }

    public CalcVar getVariable(ni.utils.str.Str name, float defaultValue = 0)
    {
        if (!myVariables.ContainsKey(name))
        {
            // A missing variable is created as a float holding the default value under the empty
            // tag, so it later appears in getVariables(Str.Empty).
            Debug.LogWarning("Variable not found: " + name);
            addVariableFloat(name, Str.Empty, defaultValue);
        }

        return myVariables[name];
    }

    private static readonly List<CalcVar> emptyVariables = new List<CalcVar>(); 

    public List<CalcVar> getVariables()
    {
        // Returns a new list, so callers can change it without touching the store.
        return new List<CalcVar>(myVariables.Values);
    }

    public List<CalcVar> getVariables(Str tag)
    {
        Dictionary<Str, CalcVar> valByTag;
        myVariablesByTags.TryGetValue(tag, out valByTag);
        if (valByTag != null)
        {
            return new List<CalcVar>(valByTag.Values);
        }
        // Unknown tags share one static empty list across all calls and instances.
        return emptyVariables;
    }

    public ni.utils.calc.CalcRule addRule(ni.utils.str.Str name, Str[] srcVars, Str targetVarName = null)
    {
        CalcVar targetVar = myStubVar;
        // Without a target name, the rule writes to the shared stub variable.
        if (targetVarName != null)
        {
            targetVar = getVariable(targetVarName);
        }

        CalcRule calcRule = new CalcRule(name, targetVar);
        for (int i = 0; i < srcVars.Length; i++)
        {
            Str sourceVarName = srcVars[i];
            // Source names go through getVariable, so an unknown source is created with value 0
            // and a warning is logged.
            calcRule.addSourceValue(getVariable(sourceVarName), true);
        }

        return calcRule;
    }

    public ni.utils.calc.CalcRule addRule(ni.utils.str.Str name, CalcVar[] srcVars, Str targetVarName = null)
    {
        CalcVar targetVar = myStubVar;
        if (targetVarName != null)
        {
            targetVar = getVariable(targetVarName);
        }

        CalcRule calcRule = new CalcRule(name, targetVar);
        for (int i = 0; i < srcVars.Length; i++)
        {
            calcRule.addSourceValue(srcVars[i], true);
        }

        return calcRule;
    }

    public CalcRule addRule(Str name, CalcVar[] srcVars, CalcVar targetVar)
    {
        CalcRule calcRule = new CalcRule(name, targetVar);
        for (int i = 0; i < srcVars.Length; i++)
        {
            calcRule.addSourceValue(srcVars[i], true);
        }
        return calcRule;
    }

    public bool isVariableTagged(Str varName, Str tag)
    {
        // True only if the variable was registered under exactly this tag when it was created.
        return myVariablesByTags.ContainsKey(tag) && myVariablesByTags[tag].ContainsKey(varName);
    }

    public void clearAll()
    {
        // Both indexes are cleared together, so the tag index never refers to a variable that the
        // name map no longer holds.
        myVariables.Clear();
        myVariablesByTags.Clear();
    }
}
}
