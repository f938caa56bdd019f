/*
 * Interns strings: each distinct text gets one shared Str instance, kept in a static map keyed by
 * the plain string. Every instance comes from create, because the constructor is private, so texts
 * that are equal share one reference. Code can then compare Str values with == or ReferenceEquals
 * and use them as cheap map keys. Derived values from toLower, split, replace and substring pass
 * back through create, so they are interned too. Static counters record how many instances were
 * built and how many characters they hold.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Collections;

namespace ni.utils.str
{
    public sealed class Str : IComparable
    {
        /// <summary>
        /// Running statistics, updated only in the constructor. Since create builds each text once,
        /// these count distinct interned strings, not calls to create.
        /// </summary>
        private static int myStrCount;
        private static int mySymbolsCount;
        private static int myMaxStrLength;

        /// <summary>
        /// Example: interning "abc" and then "de" leaves StrCount 2, SymbolsCount 5 and
        /// MaxStrLength 3.
        /// </summary>
        private Str(string str)
        {
            myString = str;
            myStrCount++;
            int symbolsCount = str.Length;
            mySymbolsCount += symbolsCount;
            if (symbolsCount > myMaxStrLength) myMaxStrLength = symbolsCount;
        }

        /// <summary>
        /// The setters let callers reset or overwrite the statistics. Nothing here changes them
        /// except the constructor.
        /// </summary>
        public static int MaxStrLength
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return myMaxStrLength; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)] set { myMaxStrLength = value; }
        }

        public static int StrCount
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return myStrCount; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)] set { myStrCount = value; }
        }

        public static int SymbolsCount
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return mySymbolsCount; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)] set { mySymbolsCount = value; }
        }
        
        /// <summary>
        /// Orders by ordinal character codes, ignoring culture. The cast throws if obj is not a
        /// Str, and a null obj fails when its field is read.
        /// </summary>
        public int CompareTo(object obj)
        {
	        return string.CompareOrdinal(myString, ((Str)obj).myString);
        }
        
        public string String
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return myString; }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override string ToString()
        {
            return myString;
        }

        private readonly string myString;
        private Str myLowerString;

        /// <summary>
        /// The lowercase form is computed once per instance and cached. It is interned too, so
        /// later calls return that same reference. ToLower follows the current culture.
        /// </summary>
        public Str toLower()
        {
            if (myLowerString == null) 
                myLowerString = create(myString.ToLower());

            return myLowerString;
        }

        /// <summary>
        /// Static initializers run in textual order, so this map must come before myEmpty: building
        /// myEmpty calls create, which reads the map.
        /// </summary>
        private static readonly HashMap<string, Str> myMap = new HashMap<string, Str>(false, "");
        private static readonly Str myEmpty = create(string.Empty);

        private bool myIsValidLocalizationKey;
        private bool myIsValidLocalizationKeyCalculated;

        /// <summary>
        /// Needs a separate flag because a false result looks the same as the default "not yet
        /// computed" value. The check runs on the lowercase text.
        /// </summary>
        public bool isValidLocalizationKey()
        {
            if (!myIsValidLocalizationKeyCalculated)
            {
                myIsValidLocalizationKey = StringUtils.isValidLocalizationKey(toLower().String);
                myIsValidLocalizationKeyCalculated = true;
            }

            return myIsValidLocalizationKey;
		}
		
        /// <summary>
        /// Each piece is interned. An empty piece, such as one between two adjacent separators,
        /// becomes the shared empty instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Str[] split(params char[] separator)
        {
            string[] splits = myString.Split(separator);
            Str[] strs = new Str[splits.Length];
            for (int i = 0; i < splits.Length; i++)
            {
                string split = splits[i];
                strs[i] = create(split);
            }

            return strs;
        }

        /// <summary>
        /// A lookup only; it never builds a new instance. It returns whatever the map holds for
        /// str, which create treats as null when the text is not yet interned.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Str get(string str)
        {
            return myMap[str];
        }

        /// <summary>
        /// Looks up the text first and builds and stores a new instance only on a miss. Calling
        /// create twice with "ok" therefore returns the same reference.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Str create(string str)
        {
            Str result = myMap[str];
            if (result == null)
            {
                result = new Str(str);
                myMap.Put(str, result);
            }

            return result;
        }

        /// <summary>
        /// Works by reference only because interning maps "" to myEmpty. A Str holding empty text
        /// that did not come from the map would not match.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool isNullOrEmpty(Str str)
        {
            return str == null || ReferenceEquals(str, myEmpty);
        }

        public static Str Empty
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return myEmpty; }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Str replace(string oldValue, string newValue)
        {
            return create(String.Replace(oldValue, newValue));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Str substring(int startIndex, int length)
        {
            return create(String.Substring(startIndex, length));
        }

        /// <summary>
        /// Copies the plain text of each entry in list order. A null entry in the list throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string[] asStringArray(List<Str> list)
        {
            string[] result = new string[list.Count];
            for (int k = 0; k < list.Count; k++)
            {
                result[k] = list[k].String;
            }
                
            return result;
        }
        
        /// <summary>
        /// Empties the intern map. Instances created afterwards are new objects, even for texts
        /// that were interned before.
        /// </summary>
        public static void _sys_clearAll()
        {
            myMap.Clear();
        }
    }
}
