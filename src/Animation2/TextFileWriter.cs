/*
 * Reads and writes one text file at a fixed path with a fixed encoding. Reads and whole-file
 * writes open their own stream and close it in a finally block. AppendLine and Append instead
 * share an append-mode writer kept in myWriter, opened on first use and left open across calls
 * until CloseWriter flushes, closes and clears it. WriteAll and WriteBytes first create the parent
 * directory and throw GameDataException when the path has no directory part.
 */
using System.IO;
using System.Text;
using Collections;

namespace Animation2
{
    public class TextFileWriter
    {
        private readonly string myPath;
        private readonly Encoding myEncoding;
        /// <summary>
        /// Null until the first Append or AppendLine; buffered text reaches the file and the file
        /// is released only once CloseWriter runs.
        /// </summary>
        private StreamWriter myWriter;

        public TextFileWriter(string path, Encoding encoding)
        {
            this.myPath = path;
            this.myEncoding = encoding;
        }

        public bool Exists()
        {
            return File.Exists(this.myPath);
        }

        public string ReadAll()
        {
            StreamReader streamReader = null;
            string result;
            try
            {
                streamReader = new StreamReader(this.myPath, this.myEncoding);
                result = streamReader.ReadToEnd();
            }
            finally
            {
                streamReader?.Close();
            }

            return result;
        }

        /// <summary>
        /// Calls onLine once per line, in file order and without line terminators; the reader is
        /// still closed if the callback throws.
        /// </summary>
        public void ReadLines(ValueCallback<string> onLine)
        {
            StreamReader streamReader = null;
            try
            {
                streamReader = new StreamReader(this.myPath, this.myEncoding);
                while (!streamReader.EndOfStream)
                {
                    var text = streamReader.ReadLine();
                    if (text != null) onLine(text);
                }
            }
            finally
            {
                streamReader?.Close();
            }
        }

        public long GetLength()
        {
            var fileInfo = new FileInfo(this.myPath);
            return fileInfo.Length;
        }

        /// <summary>
        /// Seeks the underlying byte stream directly, so offset and count are raw byte positions
        /// from the start of the file and the encoding plays no part; the returned array is always
        /// count bytes long.
        /// </summary>
        public byte[] ReadBytes(int offset, int count)
        {
            StreamReader streamReader = null;
            byte[] array;
            try
            {
                streamReader = new StreamReader(this.myPath, this.myEncoding);
                array = new byte[count];
                streamReader.BaseStream.Seek(offset, SeekOrigin.Begin);
                streamReader.BaseStream.Read(array, 0, count);
            }
            finally
            {
                streamReader?.Close();
            }

            return array;
        }

        /// <summary>
        /// Works like ReadAll but uses the encoding passed in instead of the one given at
        /// construction.
        /// </summary>
        public string ReadAllWithEncoding(Encoding encoding)
        {
            StreamReader streamReader = null;
            string result;
            try
            {
                streamReader = new StreamReader(this.myPath, encoding);
                result = streamReader.ReadToEnd();
            }
            finally
            {
                streamReader?.Close();
            }

            return result;
        }

        public void AppendLine(string line)
        {
            this.myWriter ??= new StreamWriter(this.myPath, true, this.myEncoding);
            this.myWriter.WriteLine(line);
        }

        public void Append(string text)
        {
            this.myWriter ??= new StreamWriter(this.myPath, true, this.myEncoding);
            this.myWriter.Write(text);
        }

        public void CloseWriter()
        {
            // With no open writer this does nothing, so repeated calls are harmless.
            if (this.myWriter == null) return;
            this.myWriter.Flush();
            this.myWriter.Close();
            // Clearing the field lets a later Append or AppendLine reopen the file in append mode.
            this.myWriter = null;
        }

        public void WriteAll(string content)
        {
            var text = PathUtils.GetDirectoryPath(this.myPath);
            if (text == null)
            {
                throw new GameDataException("directoryName == null");
            }

            StreamWriter streamWriter = null;
            try
            {
                Directory.CreateDirectory(text);
                // append is false, so the whole file is overwritten rather than added to.
                streamWriter = new StreamWriter(this.myPath, false, this.myEncoding);
                streamWriter.Write(content);
            }
            finally
            {
                streamWriter?.Close();
            }
        }

        public void WriteBytes(byte[] bytes, int offset, int count)
        {
            var text = PathUtils.GetDirectoryPath(this.myPath);
            if (text == null)
            {
                throw new GameDataException("directoryName == null");
            }

            StreamWriter streamWriter = null;
            try
            {
                Directory.CreateDirectory(text);
                // This writer uses neither myEncoding nor append mode, so the file is overwritten
                // with the given bytes.
                streamWriter = new StreamWriter(this.myPath);
                streamWriter.BaseStream.Write(bytes, offset, count);
            }
            finally
            {
                streamWriter?.Close();
            }
        }
    }
}
