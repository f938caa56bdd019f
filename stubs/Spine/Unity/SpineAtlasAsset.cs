// Stand-in for Spine's Spine.Unity.SpineAtlasAsset (the Spine runtime can't be had here): keeps the
// atlas text, textures and material it is made from, and reads none of them.
using UnityEngine;

namespace Spine.Unity
{
    public class SpineAtlasAsset : Object
    {
        internal TextAsset myAtlasFile;
        internal Texture2D[] myTextures;
        internal Material myMaterialPropertySource;

        /// <summary>An atlas asset made at run time from an atlas text and its page textures.</summary>
        public static SpineAtlasAsset CreateRuntimeInstance(TextAsset atlasText, Texture2D[] textures, Material materialPropertySource, bool initialize)
        {
            SpineAtlasAsset atlasAsset = new SpineAtlasAsset();
            atlasAsset.myAtlasFile = atlasText;
            atlasAsset.myTextures = textures;
            atlasAsset.myMaterialPropertySource = materialPropertySource;
            return atlasAsset;
        }
    }
}
