using System.IO;
using System.Text;
using UnityEngine;

namespace ni.utils.generators
{
    /// <summary>
    /// Writes C# source for an enum whose members are the given names in order, so each member's
    /// value is the index of its name (AtlasBuilder uses it for the frames of a packed atlas).
    /// </summary>
    public static class EnumGenerator
    {
        /// <summary>
        /// Writes "public enum enumName { names... }" to fileName.cs under the project's Assets
        /// folder, replacing that file.
        /// </summary>
        public static void generateEnum(string fileName, string enumName, string[] names)
        {
            StringBuilder source = new StringBuilder();
            source.Append("public enum ").Append(enumName).Append("\n{\n");
            for (int i = 0; i < names.Length; i++)
            {
                source.Append("\t").Append(names[i]).Append(" = ").Append(i).Append(",\n");
            }
            source.Append("}\n");
            File.WriteAllText(Application.dataPath + "/" + fileName + ".cs", source.ToString());
        }
    }
}
