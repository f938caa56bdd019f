/*
 * Static helpers over System.IO that find, delete and rename files and directories by wildcard
 * pattern, plus path-splitting helpers that turn backslashes into forward slashes. One pattern
 * string can hold several patterns separated by '|'. The file search, delete and rename methods
 * all go through AppendFilesMatching, and the rename helper rebuilds paths with the
 * slash-normalising helpers.
 */
using System.Collections.Generic;
using System.IO;

namespace Animation2
{
    public abstract class PathUtils
    {
        /// <summary>
        /// Runs one Directory.GetFiles per '|'-separated pattern and appends the results to the
        /// caller's list, which is also returned; e.g. "*.png|*.jpg" makes two searches, and a file
        /// matched by both patterns is added twice.
        /// </summary>
        public static List<string> AppendFilesMatching(List<string> files, string directory, string patterns,
            SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            foreach (var pattern in patterns.Split('|'))
                files.AddRange(Directory.GetFiles(directory, pattern, searchOption));
            return files;
        }

        public static List<string> FindFiles(string directory, string patterns, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            var list = new List<string>();
            return AppendFilesMatching(list, directory, patterns, searchOption);
        }

        public static void DeleteFiles(string directory, string patterns, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            var list = AppendFilesMatching(new List<string>(), directory, patterns, searchOption);
            for (var i = 0; i < list.Count; i++)
                File.Delete(list[i]);
        }

        public static void RenameFilesExtension(string directory, string oldExtension, string newExtension, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            // Builds the target as directory + "/" + name + "." + newExtension, e.g. "Data/a.txt"
            // renamed from "txt" to "json" becomes "Data/a.json".
            var list = AppendFilesMatching(new List<string>(), directory, "*." + oldExtension, searchOption);
            for (var i = 0; i < list.Count; i++)
            {
                var text = GetFileNameWithoutExtension(list[i]);
                File.Move(list[i], GetDirectoryPath(list[i]) + "/" + text + "." + newExtension);
            }
        }

        public static List<string> FindDirectories(string directory, string patterns, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            var list = new List<string>();
            foreach (var pattern in patterns.Split('|')) list.AddRange(Directory.GetDirectories(directory, pattern, searchOption));
            return list;
        }

        public static void OpenFile(string path)
        {
            UnityEngine.Application.OpenURL("file://" + path);
        }

        /// <summary>
        /// The ?. keeps a null from Path.GetDirectoryName as null instead of throwing;
        /// TextFileWriter checks for that null to reject paths with no directory part.
        /// </summary>
        public static string GetDirectoryPath(string path)
        {
            return Path.GetDirectoryName(path)?.Replace("\\", "/");
        }

        public static string GetFileNameWithoutExtension(string path)
        {
            return Path.GetFileNameWithoutExtension(path)?.Replace("\\", "/");
        }

        public static string GetFileName(string path)
        {
            return Path.GetFileName(path)?.Replace("\\", "/");
        }
    }
}
