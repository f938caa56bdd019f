/*
 * Converts between strings and Unity values: KeyCode, Vector3, FontStyle, TextAnchor,
 * TextAlignment, Color and numeric arrays. It also turns a semicolon-separated list of variable
 * operations into calc expressions. The named-enum readers map unknown text to a fixed default
 * rather than throwing, except for KeyCode. Each enum writer emits only names its matching reader
 * accepts. The operation parser looks up variables in GameContext.logicManager, may register rules
 * there, and fills the caller's expression and variable lists.
 */
namespace ni.serialization
{
    using App;
    using Collections;
    using ni.game;
    using ni.utils.calc;
    using ni.utils.math;
    using ni.utils.str;
    using UnityEngine;

    /**
     * This class provides methods to help convert between unity's type and string.
     */
    public static class SerializerHelper
    {
        /// <summary>
        /// Null or empty gives KeyCode.None; any other text must be an exact KeyCode name, since
        /// Enum.Parse is called case-sensitively here, or it throws.
        /// </summary>
        public static KeyCode keyCodeFromString(this string str)
        {
            if(string.IsNullOrEmpty(str))
                return KeyCode.None;
            return (KeyCode)System.Enum.Parse(typeof(KeyCode), str);
        }

        public static string stringFromKeyCode(this KeyCode keyCode)
        { return keyCode.ToString(); }

        /// <summary>
        /// Accepts "(1,2,3)" or "1,2,3". Outer parentheses are stripped only when both are present.
        /// Then the first three comma-separated parts are parsed with float.Parse, which uses the
        /// current culture; fewer than three parts throws IndexOutOfRangeException.
        /// </summary>
        public static Vector3 vector3FromString(string sVector)
        {
            // Remove the parentheses
            if (sVector.StartsWith("(") && sVector.EndsWith(")")) {
                sVector = sVector.Substring(1, sVector.Length-2);
            }
            
            // split the items
            string[] sArray = sVector.Split(',');
            
            // store as a Vector3
	        return new Vector3(
		        float.Parse(sArray[0]),
		        float.Parse(sArray[1]),
		        float.Parse(sArray[2]));
        }

        /// <summary>
        /// Unrecognised or null text falls back to Normal.
        /// </summary>
        public static FontStyle fontStyleFromString(string str)
        {
            switch(str)
            {
                case "Normal":
				    return FontStyle.Normal;
                case "Bold":
                    return FontStyle.Bold;
                case "Italic":
                    return FontStyle.Italic;
                case "BoldAndItalic":
                    return FontStyle.BoldAndItalic;
            }
            return FontStyle.Normal;
        }

        public static string stringFromFontStyle(FontStyle fontStyle)
        {
            switch(fontStyle)
            {
                case FontStyle.Bold:
                    return "Bold";
                case FontStyle.Italic:
                    return "Italic";
                case FontStyle.BoldAndItalic:
                    return "BoldAndItalic";
            }
            return "Normal";
        }

        /// <summary>
        /// Unrecognised text falls back to UpperLeft, the same value stringFromTextAnchor returns
        /// for enum values outside its cases.
        /// </summary>
        public static TextAnchor textAnchorFromString(string str)
        {
            switch (str)
            {
                case "LowerCenter":
                    return TextAnchor.LowerCenter;
                case "LowerLeft":
                    return TextAnchor.LowerLeft;
                case "UpperLeft":
                    return TextAnchor.UpperLeft;
                case "LowerRight":
                    return TextAnchor.LowerRight;
                case "UpperRight":
                    return TextAnchor.UpperRight;
                case "UpperCenter":
                    return TextAnchor.UpperCenter;
                case "MiddleCenter":
                    return TextAnchor.MiddleCenter;
                case "MiddleLeft":
                    return TextAnchor.MiddleLeft;
                case "MiddleRight":
                    return TextAnchor.MiddleRight;
            }
            return TextAnchor.UpperLeft;
        }

        public static string stringFromTextAnchor(TextAnchor textAnchor)
        {
            switch (textAnchor)
            {
                case TextAnchor.LowerCenter:
                    return "LowerCenter";
                case TextAnchor.LowerLeft:
                    return "LowerLeft";
                case TextAnchor.UpperLeft:
                    return "UpperLeft";
                case TextAnchor.LowerRight:
                    return "LowerRight";
                case TextAnchor.UpperRight:
                    return "UpperRight";
                case TextAnchor.UpperCenter:
                    return "UpperCenter";
                case TextAnchor.MiddleCenter:
                    return "MiddleCenter";
                case TextAnchor.MiddleLeft:
                    return "MiddleLeft";
                case TextAnchor.MiddleRight:
                    return "MiddleRight";
            }
            return "UpperLeft";
        }

        /// <summary>
        /// Unrecognised text falls back to Left.
        /// </summary>
        public static TextAlignment textAlignmentFromString(string str)
        {
            switch(str)
            {
                case "Left":
                    return TextAlignment.Left;
                case "Center":
                    return TextAlignment.Center;
                case "Right":
                    return TextAlignment.Right;
            }
            return TextAlignment.Left;
        }

        public static string stringFromTextAlignment(TextAlignment textAlignment)
        {
            switch(textAlignment)
            {
                case TextAlignment.Center:
                    return "Center";
                case TextAlignment.Right:
                    return "Right";
            }
            return "Left";
        }

        public static string stringFromColor(Color color)
        { return color.toHex(); }

        public static Color colorFromString(string hex)
        { return StringUtils.fromHex(hex); }

        /// <summary>
        /// Splits on ',', so the array has one entry per comma plus one; "4,5,6" gives {4, 5, 6},
        /// with each part parsed by NIMathUtils.ParseToInt.
        /// </summary>
        public static int[] intArrayFromString(string arrayDecription)
        {
            string[] arrayStr = arrayDecription.Split(',');
            int[] outArray = new int[arrayStr.Length];

            for(int i = 0; i < arrayStr.Length; ++i)
            {
                outArray[i] = NIMathUtils.ParseToInt(arrayStr[i]);
            }

            return outArray;
        }
        /// <summary>
        /// Float counterpart, reading the comma-joined format stringFromArray writes.
        /// </summary>
        public static float[] floatArrayFromString(string arrayDecription)
        {
            string[] arrayStr = arrayDecription.Split(',');
            float[] outArray = new float[arrayStr.Length];

            for(int i = 0; i < arrayStr.Length; ++i)
            {
                outArray[i] = NIMathUtils.ParseToFloat(arrayStr[i]);
            }

            return outArray;
        }

        /// <summary>
        /// Formats each element with the invariant culture, so 1.5f becomes "1.5" regardless of
        /// locale, and joins the results with ','.
        /// </summary>
        public static string stringFromArray<TValue>(TValue[] array)
        {
            string[] strings = new string[array.Length];
            for(int i = 0; i < strings.Length; ++i)
            {
                strings[i] = System.Convert.ToString(array[i], System.Globalization.CultureInfo.InvariantCulture);
            }

            string resultStr = string.Join(",", strings);

            return resultStr;
        }

        /// <summary>
        /// Handles each ';'-separated statement, such as "hp+5" or "speed=$base", on its own; a
        /// statement with no operator, such as an empty piece after a trailing ';', adds nothing.
        /// </summary>
        public static void createExpressionsAndVariablesFromString(string variablesString, ItemList<CalcVarOperation> expressions, System.Collections.Generic.List<CalcVar> variables)
        {
            string[] definition = variablesString.Split(';');
            foreach(string s in definition)
            {
                processOperation(s, expressions, variables);
            }
        }

        /// <summary>
        /// The first operator found, checked in the order +, -, =, *, decides how the statement is
        /// split.
        /// </summary>
        private static void processOperation(string expression, ItemList<CalcVarOperation> expressions, System.Collections.Generic.List<CalcVar> variables)
        {
            if (expression.Contains("+"))
            {
                process(expression, '+', CalcVarExpressionCreator.createAddOperation, expressions, variables);
                return;
            }
            if (expression.Contains("-"))
            {
                process(expression, '-', CalcVarExpressionCreator.createMinusOperation, expressions, variables);
                return;
            }
            if (expression.Contains("="))
            {
                process(expression, '=', CalcVarExpressionCreator.createAssignmentOperation, expressions, variables);
                return;
            }
            if (expression.Contains("*"))
            {
                process(expression, '*', CalcVarExpressionCreator.createMulOperation, expressions, variables);
            }
        }

        /// <summary>
        /// Splits on op into the target name and the operand. A "$name" operand binds to that logic
        /// variable: param starts with its current value, and a rule keeps param updated from it.
        /// Otherwise the operand is parsed as a constant, and for '-' param holds the negated text,
        /// so "hp-5" uses 5 in the expression and gives param -5.
        /// </summary>
        private static void process(string expression, char op, CalcVarExpressionCreator.OPDelegate opDelegate, ItemList<CalcVarOperation> expressions, System.Collections.Generic.List<CalcVar> variables)
        {
            CalcVar paramCalcVar;
            ni.game.logic.LogicManager logicManager = GameContext.logicManager;
            var opString = op.ToString();
            string[] opComponents = expression.Split(op);
            var varName = Str.create(opComponents[0]);
            CalcVar param;
            if (opComponents[1].StartsWith("$"))
            {
                CalcVar variableRef = GameContext.logicManager.getVariable(Str.create(opComponents[1].Substring(1)));
                paramCalcVar = variableRef;
                param = new CalcVar(varName, variableRef.getValue());

                var vControlledByVariableRef = variableRef;
                logicManager.addRule(ni.game.logic.SystemStrings.str_rule, new[] { variableRef }, param)
                        .delegateCalcFunction
                        = delegate() { return vControlledByVariableRef.getValue(); };
            }
            else
            {
                paramCalcVar = CalcVar.createFromStringValue(varName, opComponents[1]);
                if (op == '-')
                    param = CalcVar.createFromStringValue(varName, opString + opComponents[1]);
                else
                    param = paramCalcVar;
            }

            // The expression is built over a fresh result variable set to 0, with the target
            // variable and the operand as inputs, and is wrapped in a Set operation that writes
            // into the target.
            CalcVar resultCalcVar = CalcVar.createFromStringValue(ni.game.logic.SystemStrings.str_result, "0");
            ICalcVarExpression expr = opDelegate(resultCalcVar, new VariableExpression(logicManager.getVariable(Str.create(opComponents[0]))), new VariableExpression(paramCalcVar));
            expressions.add(new CalcVarOperation.Set(logicManager.getVariable(Str.create(opComponents[0])), expr));

            // param goes back to the caller under the target's name, whether it is bound to a
            // variable or holds a constant.
            variables.Add(param);
        }
    }

}
