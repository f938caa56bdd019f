/*
 * Central list of fixed project-relative folder and file paths under Assets/Resources, returned as
 * forward-slash strings with no trailing slash, so callers can append "/name".
 */
namespace Animation2
{
    public abstract class ProjectPaths
    {
        /// <summary>
        /// The logger config lies inside ConfigFolder() but is spelled out in full here rather than
        /// built from it.
        /// </summary>
        public static string LoggerConfigPath()
        {
            return "Assets/Resources/Common/Config/loggerConfig.txt";
        }

        public static string ConfigFolder()
        {
            return "Assets/Resources/Common/Config";
        }

        public static string DataFolder()
        {
            return "Assets/Resources/Common/Data";
        }

        public static string LevelsFolder()
        {
            return "Assets/Resources/Common/Data/Levels";
        }

        public static string ExtraFolder()
        {
            return "Assets/Resources/Common/Extra";
        }

        public static string TexturesFolder()
        {
            return "Assets/Resources/Common/Textures";
        }

        public static string ResourcesFolder()
        {
            return "Assets/Resources";
        }

        public static string IconsFolder()
        {
            return "Assets/Resources/Common/Icons";
        }

        /// <summary>
        /// Unlike the sibling icon folders, this one sits under the Extra folder, so it resolves to
        /// Assets/Resources/Common/Extra/IconsCE.
        /// </summary>
        public static string CeIconsFolder()
        {
            return ExtraFolder() + "/IconsCE";
        }

        public static string SeIconsFolder()
        {
            return "Assets/Resources/Common/IconsSE";
        }
    }
}
