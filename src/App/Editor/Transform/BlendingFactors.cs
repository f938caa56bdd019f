using System;
using ni.utils.str;
using UnityEngine.Rendering;

namespace App.Editor.Transform
{
    /// <summary>
    /// The names of the blend factors that a renderer's source and destination modes take, indexed
    /// by the mode's value (Unity's BlendMode), so that a list position is the value stored.
    /// </summary>
    public static class BlendingFactors
    {
        public static readonly Str[] Factors = createFactors();

        private static Str[] createFactors()
        {
            Array modes = Enum.GetValues(typeof(BlendMode));
            Str[] factors = new Str[modes.Length];
            foreach (BlendMode mode in modes)
                factors[(int)mode] = Str.create(mode.ToString());
            return factors;
        }
    }
}
