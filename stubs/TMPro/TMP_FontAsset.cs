// Stand-in for TextMesh Pro's TMPro.TMP_FontAsset (TextMesh Pro can't be had here): a font with
// metrics of 1.2 lines to the point size and every character; its material draws nothing.
using UnityEngine;
using UnityEngine.TextCore;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        private Material myMaterial;
        private FaceInfo myFaceInfo = new FaceInfo { pointSize = 100f, lineHeight = 120f };

        public FaceInfo faceInfo
        {
            get { return myFaceInfo; }
        }

        /// <summary>The placeholder font has every character.</summary>
        public bool HasCharacter(char character)
        {
            return true;
        }

        /// <summary>The material that texts using this font share unless they are given another.</summary>
        public Material material
        {
            get
            {
                if (myMaterial == null)
                {
                    myMaterial = new Material(Shader.Find("TextMeshPro/Distance Field"));
                    myMaterial.name = name + " Material";
                }
                return myMaterial;
            }
        }
    }
}
