/*
 * Stores a blob as a file named by its id plus .blob in the blob folder of the table's owner. One
 * constructor wraps an existing id without touching disk. The other copies a stream into a new
 * file under a fresh GUID id. OpenStream registers each opened file with the table, so Delete can
 * close every stream for that id before removing the file.
 */
using System;
using System.IO;
using WorkNodes;

namespace Animation2
{
    internal class BlobFile
    {
        #region Private Fields

        private readonly Table _table;
        private readonly string _id;
        #endregion

        #region Internal Methods

        internal BlobFile(Table table, string id)
        {
            _table = table;
            _id = id;
        }

        internal BlobFile(Table table, Stream stream)
        {
            _table = table;
            _id = Guid.NewGuid().ToString();

            // CreateNew throws if a file with this name already exists, so the new GUID must name
            // a new file.
            var file = File.Open(getFullPath(), FileMode.CreateNew, FileAccess.ReadWrite);

            try
            {
                if (stream is MemoryStream)
                {
                    var memoryStream = (MemoryStream)stream;
                    // WriteTo copies the whole buffer whatever the stream's Position is, and the
                    // finally block still closes both streams after this return.
                    memoryStream.WriteTo(file);
                    return;
                }

                // Other streams are rewound when seekable, then copied in 16384-byte chunks until
                // Read returns 0.
                if (stream.CanSeek)
                {
                    stream.Seek(0, SeekOrigin.Begin);
                }

                const int bufferLength = 16384;

                var buffer = new byte[bufferLength];

                while (true)
                {
                    var numberOfBytesRead = stream.Read(buffer, 0, bufferLength);

                    if (numberOfBytesRead == 0)
                    {
                        return;
                    }

                    file.Write(buffer, 0, numberOfBytesRead);
                }
            }
            finally
            {
                stream.Close();
                file.Close();
            }
        }
        internal void Delete()
        {
            _table.CloseBlobStreams(_id);

            try
            {
                File.Delete(getFullPath());
            }
            catch (Exception) {}
        }

        internal string GetId()
        {
            return _id;
        }

        private string getFullPath()
        {
            return Path.Combine(_table.Owner().BlobFolder(), $"{_id}.blob");
        }
        public Stream OpenStream()
        {
            var file = File.Open(getFullPath(), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
            _table.AddBlobStream(_id, file);

            return file;
        }
        #endregion
    }
}
