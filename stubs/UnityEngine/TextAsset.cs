// Stand-in for Unity's UnityEngine.TextAsset (Unity can't be had here): a text file's contents,
// as text and as bytes; Resources.Load makes it from a file under Assets/Resources.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly string myText;
        private readonly byte[] myBytes;

        internal TextAsset(string text, byte[] bytes)
        {
            myText = text;
            myBytes = bytes;
        }

        public string text
        {
            get { return myText; }
        }

        public byte[] bytes
        {
            get { return myBytes; }
        }

        public override string ToString()
        {
            return myText;
        }
    }
}
