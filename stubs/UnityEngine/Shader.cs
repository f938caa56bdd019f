// Stand-in for Unity's UnityEngine.Shader (Unity can't be had here): a named shader that draws
// nothing, and Unity's stable id for each property name.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> ourShaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> ourPropertyIds = new Dictionary<string, int>();

        private Shader(string name)
        {
            this.name = name;
        }

        /// <summary>The shader of that name; the same object for the same name, as in Unity.</summary>
        public static Shader Find(string name)
        {
            Shader shader;
            if (!ourShaders.TryGetValue(name, out shader))
            {
                shader = new Shader(name);
                ourShaders.Add(name, shader);
            }
            return shader;
        }

        /// <summary>One id for each property name, the same every time it is asked for.</summary>
        public static int PropertyToID(string name)
        {
            int id;
            if (!ourPropertyIds.TryGetValue(name, out id))
            {
                id = ourPropertyIds.Count + 1;
                ourPropertyIds.Add(name, id);
            }
            return id;
        }
    }
}
