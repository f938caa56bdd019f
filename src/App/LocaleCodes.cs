/*
 * Holds locale codes as shared static Str values for Russian and English.
 */
using ni.utils.str;

namespace App
{
    public static class LocaleCodes {
        
        public static Str RussianLocale = Str.create("ru");
            
        public static Str EnglishLocale = Str.create("en");
    }
}
