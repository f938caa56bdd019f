// Stand-in for Unity's UnityEngine.Material (Unity can't be had here): holds its shader, property
// values and keywords, so that Get returns what Set stored; draws nothing. As in Unity, floats and
// ints share one store, and colors and vectors another.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private static readonly int ourColorId = Shader.PropertyToID("_Color");

        private readonly Dictionary<int, float> myFloats = new Dictionary<int, float>();
        private readonly Dictionary<int, Vector4> myVectors = new Dictionary<int, Vector4>();
        private readonly Dictionary<int, Vector4[]> myVectorArrays = new Dictionary<int, Vector4[]>();
        private readonly Dictionary<int, Texture> myTextures = new Dictionary<int, Texture>();
        private readonly HashSet<string> myKeywords = new HashSet<string>();

        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>A copy of source: its shader, name, values and keywords.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            myFloats = new Dictionary<int, float>(source.myFloats);
            myVectors = new Dictionary<int, Vector4>(source.myVectors);
            myVectorArrays = new Dictionary<int, Vector4[]>(source.myVectorArrays);
            myTextures = new Dictionary<int, Texture>(source.myTextures);
            myKeywords = new HashSet<string>(source.myKeywords);
        }

        /// <summary>The "_Color" property.</summary>
        public Color color
        {
            get { return GetColor(ourColorId); }
            set { SetColor(ourColorId, value); }
        }

        public void SetFloat(int nameID, float value)
        {
            myFloats[nameID] = value;
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public void SetInt(int nameID, int value)
        {
            SetFloat(nameID, value);
        }

        public void SetColor(int nameID, Color value)
        {
            SetVector(nameID, value);
        }

        public void SetColor(string name, Color value)
        {
            SetColor(Shader.PropertyToID(name), value);
        }

        /// <summary>Black (all zeros) when the property was never set.</summary>
        public Color GetColor(int nameID)
        {
            return GetVector(nameID);
        }

        public void SetVector(int nameID, Vector4 value)
        {
            myVectors[nameID] = value;
        }

        /// <summary>
        /// The shader is never consulted: an unset property gives zeros here, not the shader's
        /// default as in Unity, and a property the shader lacks raises no error.
        /// </summary>
        public Vector4 GetVector(int nameID)
        {
            Vector4 value;
            myVectors.TryGetValue(nameID, out value);
            return value;
        }

        public void SetVectorArray(int nameID, Vector4[] values)
        {
            myVectorArrays[nameID] = (Vector4[]) values.Clone();
        }

        public void SetTexture(int nameID, Texture value)
        {
            myTextures[nameID] = value;
        }

        public Texture GetTexture(int nameID)
        {
            Texture value;
            myTextures.TryGetValue(nameID, out value);
            return value;
        }

        public void EnableKeyword(string keyword)
        {
            myKeywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            myKeywords.Remove(keyword);
        }
    }
}
