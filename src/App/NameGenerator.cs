/*
 * Builds short lowercase pseudo-words: an optional leading vowel, several consonant–vowel pairs,
 * then an optional trailing consonant, all drawn from NIMathUtils random calls. One static
 * StringBuilder is reused and cleared at the start of each call.
 */
using System.Text;
using ni.utils.math;

namespace App
{
    /// <summary>
    /// Utility class to generate random words.
    /// </summary>
    public static class NameGenerator
    {
        private static readonly string myConsonants = "bcdfghjklmnpqrstvwxyz";
        private static readonly string myVowels = "aeiou";
        private static readonly StringBuilder myStringBuilder = new StringBuilder();

        private static char RandomConsonant()
        {
            int index = NIMathUtils.randomNormal(0, myConsonants.Length);
            return myConsonants[index];
        }

        private static char RandomVowel()
        {
            int index = NIMathUtils.randomNormal(0, myVowels.Length);
            return myVowels[index];
        }

        /// <summary>
        /// Returns random word.
        /// </summary>
        /// <returns></returns>
        public static string Generate()
        {
            myStringBuilder.Clear();
            if(NIMathUtils.randomNormal(1, 5) < 2) {
                myStringBuilder.Append(RandomVowel());
            }
            // The pair count is the truncated value of randomBinomial() × 2 + 3; a draw of 0.5
            // gives 4 pairs.
            for(int i = (int)(NIMathUtils.randomBinomial() * 2f + 3f); i > 0; i--)
            {
                // Each pair is a consonant followed by a vowel.
                myStringBuilder.Append(RandomConsonant()).Append(RandomVowel());
            }
            if (NIMathUtils.randomNormal(1, 5) < 2) {
                myStringBuilder.Append(RandomConsonant());
            }
            return myStringBuilder.ToString();
        }
    }
}
