/*
 * One registry entry: its key, silence percentage, alternative files with their resource paths,
 * and a volume factor shared by them.
 */
using System.Collections.Generic;
using Collections;
using ni.utils.str;

namespace App.Processing
{
    public class SoundEntry
    {
        public Str myKey;
        public int mySilenceProbability;
        public readonly List<Str> myFiles = new List<Str>();
        public readonly HashMap<Str, Str> myPathMap = new HashMap<Str, Str>(false, "");
        public float myVolume = 1f;
    }
}
