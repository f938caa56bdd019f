/*
 * Stores one value of type T0 as JSON in a single file, read and written as UTF-16
 * (Encoding.Unicode) through Unity's JsonUtility; the path is fixed at construction.
 */
using System.IO;
using System.Text;
using UnityEngine;

namespace Animation2
{
    public class JsonFileStore<T0>
    {
        private readonly string myPath;

        public JsonFileStore(string path)
        {
            this.myPath = path;
        }

        public bool Exists()
        {
            return File.Exists(this.myPath);
        }

        public T0 Load()
        {
            StreamReader streamReader = null;
            T0 result;
            try
            {
                // Any read or parse exception reaches the caller, but the finally block still
                // closes the reader.
                streamReader = new StreamReader(this.myPath, Encoding.Unicode);
                result = JsonUtility.FromJson<T0>(streamReader.ReadToEnd());
            }
            finally
            {
                if (streamReader != null) streamReader.Close();
            }

            return result;
        }

        public void Save(T0 value)
        {
            StreamWriter streamWriter = null;
            try
            {
                // append is false, so each save replaces the whole file; the JSON is
                // pretty-printed and ends with a newline.
                streamWriter = new StreamWriter(this.myPath, false, Encoding.Unicode);
                streamWriter.WriteLine(JsonUtility.ToJson(value, true));
            }
            finally
            {
                streamWriter?.Close();
            }
        }
    }
}
