using ni.utils.str;

namespace ni.utils.calc.context {
  /// <summary>
  /// A scope of CalcVars that finds a variable by name; contexts chain to a parent context.
  /// </summary>
  public interface ICalcVarContext {
    CalcVar getVariable(Str name);
  }
}
