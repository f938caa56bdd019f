/*
 * Computes a 32-bit FNV-1a hash, XOR-ing each UTF-16 char into the state before multiplying by the
 * prime; null input returns 0.
 */
namespace Events
{
    internal sealed class Fnv1aHasher
    {
        internal static uint Hash(string text)
        {
            uint hash = 0;
            if (text != null)
            {
                hash = 2166136261u;
                for (int i = 0; i < text.Length; i++)
                {
                    hash = (text[i] ^ hash) * 16777619u;
                }
            }
            return hash;
        }
    }
}
