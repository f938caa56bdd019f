/*
 * Holds named calculation variables and, grouped by action tag, lists of operations built from
 * JSON. Lookups fall back from local variables to a parent context, then to either a wrapped
 * context (test facade) or the game's logic manager. In the "vars" array, "newvar" entries add
 * variables; any other action builds an expression chain and a Set or Increment operation stored
 * under that tag. commit and rollback run every operation of a tag in list order.
 */
using System.Collections.Generic;
using App;
using ni.serialization;
using ni.utils.str;

namespace ni.utils.calc.context {
  public class CalcVarsContext : ICalcVarContext, ISerializable {
    
    /// <summary>
    /// Name shared by every intermediate variable in the built expression chains.
    /// </summary>
    private static readonly Str strTemp = Str.create("temp");
    
    private readonly ICalcVarContext myParentContext;
    /// <summary>
    /// Kept so createTestFacade can replay the same JSON; call that only after unSerialize has
    /// stored a serializer.
    /// </summary>
    private JsonSerializer myJsonSerializer;
    private readonly bool myIsTestFacade;
    /// <summary>
    /// Set only on test facades, as the source that missing variables are copied from.
    /// </summary>
    private ICalcVarContext myInternalContext;

    /// <summary>
    /// Cached local variables
    /// </summary>
    private Dictionary<Str, CalcVar> myVars = new Dictionary<Str, CalcVar>();
    
    private readonly Dictionary<Str, List<CalcVarOperation>> myOperations = 
      new Dictionary<Str, List<CalcVarOperation>>();

    public CalcVarsContext(ICalcVarContext parentContext = null, bool isTestFacade = false) {
      myParentContext = parentContext;
      myIsTestFacade = isTestFacade;
    }

    public ICalcVarContext getParentContext() {
      return myParentContext;
    }

    public ICalcVarContext createTestFacade(ICalcVarContext parentContext) {
      // The initializer sets myInternalContext before unSerialize runs, so lookups during the
      // replay can already copy from this context.
      var ctx = new CalcVarsContext(parentContext, true) {myInternalContext = this};
      ctx.unSerialize(myJsonSerializer);
      return ctx;
    }
    
    public void addVariable(CalcVar calcVar) {
      // Dictionary.Add throws on a duplicate name, so a repeated "newvar" for the same variable
      // fails.
      myVars.Add(calcVar.getName(), calcVar);
    }

    public void commit(Str actionTag) {
      // An unknown tag is ignored.
      if (myOperations.ContainsKey(actionTag)) {
        var ops = myOperations[actionTag];

        for (var i = 0; i < ops.Count; i++) {
          ops[i].commit();
        }
      }
    }

    public void rollback(Str actionTag) {
      if (myOperations.ContainsKey(actionTag)) {
        var ops = myOperations[actionTag];
        
        for (var i = 0; i < ops.Count; i++) {
          ops[i].rollback();
        }
      }
    }

    public List<CalcVarOperation> getOperations(Str actionTag) {
      if (myOperations.ContainsKey(actionTag)) {
        return myOperations[actionTag];
      }
      
      // This empty list is not stored, so adding to it registers nothing.
      return new List<CalcVarOperation>();
    }

    public CalcVar getVariable(Str name) {
      
      CalcVar calcVar;
      myVars.TryGetValue(name, out calcVar);

      if (calcVar == null && myParentContext != null) {
        calcVar = myParentContext.getVariable(name);
      }
      
      if (calcVar == null) {
        // The copy is cached in myVars, so later lookups on the facade return the same copy rather
        // than the wrapped context's variable.
        if (myIsTestFacade) {
          var ctxVar = myInternalContext.getVariable(name);
          calcVar = new CalcVar(name, ctxVar.getValue(), ctxVar.getDefaultValue());
          myVars.Add(name, calcVar);
        }
        else {
          // The logic manager's result is not cached locally.
          calcVar = GameContext.logicManager.tryGetVariable(name);
        }
      }

      return calcVar;
    }

    private void unSerialize(Str tag, JsonSerializer child) {
      var variable = CalcVar.createFromStringValue(strTemp, child.getString("value", ""));
      // Each optional key below wraps the previous expression. With tempMul and max present, the
      // result is a max guard around a Mul around this assignment.
      Expression expression = new AssignmentExpression(new CalcVar(strTemp, 0), new VariableExpression(variable));

      var varMul = child.getStr("linkMul");
      if (!string.IsNullOrEmpty(varMul.String)) {
        // Referenced variables are resolved now, at load time, through the normal lookup chain.
        var mulVariable = getVariable(varMul);
        expression = new MulExpression(new CalcVar(strTemp, 0), expression, new VariableExpression(mulVariable));
      }

      var tempMul = child.getStr("tempMul");
      if (!string.IsNullOrEmpty(tempMul.String)) {
        expression = new MulExpression(new CalcVar(strTemp, 0), 
          expression, new VariableExpression(getVariable(tempMul)));
      }

      var tempAdd = child.getStr("tempAdd");
      if (!string.IsNullOrEmpty(tempAdd.String)) {
        expression = new AddExpression(new CalcVar(strTemp, 0), 
          expression, new VariableExpression(getVariable(tempAdd)));
      }

      var guard = child.getString("guard", "");
      if (!string.IsNullOrEmpty(guard)) {
        // Only "not_negative" is recognized; any other guard value adds nothing.
        if (guard == "not_negative") {
          expression = new GuardNotNegativeExpression(new CalcVar(strTemp, 0), expression);
        }
      }
      
      if (child.hasKey("max")) {
        // The limit becomes a constant temporary variable holding the float read from "max".
        expression = new GuardMaxValueExpression(new CalcVar(strTemp, 0), 
          expression, new VariableExpression(new CalcVar(strTemp, child.getFloat("max"))));
      }

      List<CalcVarOperation> ops;
      // Entries sharing a tag append to one list, in JSON order.
      if (myOperations.ContainsKey(tag)) {
        ops = myOperations[tag];
      }
      else {
        ops = new List<CalcVarOperation>();
        myOperations.Add(tag, ops);
      }
      
      // An op other than "set" or "add" adds no operation, but the tag's list stays registered.
      var opType = child.getString("op", "");
      if (opType == "set") {
        ops.Add(new CalcVarOperation.Set(getVariable(child.getStr("var")), expression));
      }
      else if (opType == "add") {
        ops.Add(new CalcVarOperation.Increment(getVariable(child.getStr("var")), expression));
      }
    }

    public void unSerialize(JsonSerializer serializer) {
      // Stored before parsing so a later createTestFacade can replay it.
      myJsonSerializer = serializer;
      var vars = serializer.getJsonSerializerArray("vars");
      // Without a "vars" array the context stays empty.
      if (vars != null) {
        for (var i = 0; i < vars.size(); i++) {
          var child = vars.getItem(i);
          var action = child.getString("action", "");
          if (action == "newvar") {
            addVariable(CalcVar.createFromStringValue(child.getStr("var"), child.getString("value", "")));
          }
          else {
            unSerialize(child.getStr("action"), child);
          }
        }
      }
    }

    public void serialize(JsonSerializer serializer) {
      
    }
  }
}
