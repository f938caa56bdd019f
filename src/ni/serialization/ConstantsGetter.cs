/*
 * Resolves reference strings found in JSON data. The first character picks the source: '$' reads a
 * logic variable through GameContext.logicManager, and '#' reads a ConfigConstants entry. The rest
 * of the string is the name looked up. Each getter comes in a try form, which returns a success
 * flag with an out value, and a plain form, which returns the value. Any other first character
 * yields the default. JsonSerializer calls these only after checking the prefix itself.
 */
namespace ni.serialization
{
    using App;
    using ni.game.logic;
    using ni.utils.str;

    /**
     * This class provides methods to get the value of a constant from the json file.
     * currently support the following constants: variables and config constants.
     * 
     * if the string starts with #, then it is a config constant.
     * if the string starts with $, then it is a variable constant.
     * 
     * This class is used when parse an json
     */
    public static class ConstantsGetter
    {
        /// <summary>
        /// Reads only the first character, so entry must be non-empty; an empty string throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static bool isFirstSymbolSpecial(string entry)
        {
            char symbol = entry[0];
            return symbol == '$' || symbol == '#';
        }

        /// <summary>
        /// The prefix is stripped before the lookup, so "$hp" asks the logic manager for "hp" and
        /// "#hp" asks ConfigConstants for "hp"; the returned flag comes from that source.
        /// </summary>
        public static bool getFloat(string varName, out float value, float defaultValue)
        {
            switch (varName[0])
            {
                case '$':
                    return GameContext.logicManager.getVariableValueAsFloat(Str.create(varName.Substring(1)), out value, defaultValue);
                case '#':
                    return ConfigConstants.TryGetFloat(varName.Substring(1), out value, defaultValue);
            }

            // No recognised prefix: report failure and hand back the default.
            value = defaultValue;
            return false;
        }

        public static float getFloat(string varName, float defaultValue)
        {
            switch(varName[0])
            {
                case '$':
                    return GameContext.logicManager.getVariableValueAsFloat(Str.create(varName.Substring(1)), defaultValue);
                case '#':
                    return ConfigConstants.GetFloat(varName.Substring(1), defaultValue);
            }
            
            return defaultValue;
        }

        public static bool getInt(string varName, out int value, int defaultValue)
        {
            char symbol = varName[0];
            switch (symbol)
            {
                case '$':
                    return GameContext.logicManager.getVariableValueAsInt(Str.create(varName.Substring(1)), out value, defaultValue);
                case '#':
                    return ConfigConstants.TryGetInt(varName.Substring(1), out value, defaultValue);
            }

            value = defaultValue;
            return false;
        }

        public static int getInt(string varName, int defaultValue)
        {
            switch (varName[0])
            {
                case '$':
                    return GameContext.logicManager.getVariableValueAsInt(Str.create(varName.Substring(1)), defaultValue);
                case '#':
                    return ConfigConstants.GetInt(varName.Substring(1), defaultValue);
            }
            
            return defaultValue;
        }

        public static bool getBool(string varName, out bool value, bool defaultValue)
        {
            char symbol = varName[0];
            switch (symbol)
            {
                case '$':
					// Logic variables are read as ints: the default is encoded as 1 or 0, and only
					// a stored 1 reads as true, so a variable holding 2 gives false even when the
					// default was true.
					int result = defaultValue ? 1 : 0;
					bool getRes = GameContext.logicManager.getVariableValueAsInt(Str.create(varName.Substring(1)), out result, result);
					value = result == 1;
					return getRes;
                case '#':
                    return ConfigConstants.TryGetBool(varName.Substring(1), out value, defaultValue);
            }

            value = defaultValue;
            return false;
        }

        public static bool getBool(string varName, bool defaultValue)
        {
            switch (varName[0])
            {
                case '$':
					// Same int encoding as the try form: a default of false passes 0, and the
					// result is true only when the lookup returns exactly 1.
					int result = defaultValue ? 1 : 0;
                    result = GameContext.logicManager.getVariableValueAsInt(Str.create(varName.Substring(1)), result);
                    return result == 1;
                case '#':
                    return ConfigConstants.GetBool(varName.Substring(1), defaultValue);
            }
            
            return defaultValue;
        }

        /// <summary>
        /// Only config constants supply strings here; a '$' reference is not resolved and returns
        /// the default with false.
        /// </summary>
        public static bool getStr(string varName, out Str value, Str defaultValue)
        {
            if (varName[0] != '#')
            {
                value = defaultValue;
                return false;
            }
            
            return ConfigConstants.TryGetString(varName.Substring(1), out value, defaultValue);
        }

        /// <summary>
        /// Same '#'-only rule; with the null default, an unprefixed name returns null.
        /// </summary>
        public static Str getStr(string varName, Str defaultValue = null)
        {
            if (varName[0] != '#')
                return defaultValue;
            
            return ConfigConstants.GetString(varName.Substring(1), defaultValue);
        }
    }
}
