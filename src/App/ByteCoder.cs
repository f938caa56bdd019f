using System.Text;

namespace App {
  /// <summary>
  /// Byte coder behind Crypter. A table made by MakeTable from a dictionary of 32 bytes swaps
  /// the low five bits of every byte, shifted by the byte's position, so equal characters code
  /// differently along the text; the top three bits stay as they are. The encoding table and the
  /// decoding table are inverses of each other, so a decoder made from the same dictionary reads
  /// back what an encoder wrote.
  /// </summary>
  public class ByteCoder {
    private const int TABLE_SIZE = 32;
    private const int LOW_BITS = TABLE_SIZE - 1;
    /// <summary>
    /// Steps through the dictionary with a stride that is odd, so every entry is taken once.
    /// </summary>
    private const int STRIDE = 13;

    private byte[] myTable;

    /// <summary>
    /// Builds the encoding table (a permutation of the dictionary's entries) or, for decoding, its
    /// inverse. The dictionary holds the 32 values 0..31 in any order.
    /// </summary>
    public static byte[] MakeTable(byte[] dictionary, bool forEncoding) {
      var encoding = new byte[TABLE_SIZE];
      for (var i = 0; i < TABLE_SIZE; i++) {
        encoding[i] = dictionary[(i * STRIDE + 7) % TABLE_SIZE];
      }
      if (forEncoding) {
        return encoding;
      }
      var decoding = new byte[TABLE_SIZE];
      for (var i = 0; i < TABLE_SIZE; i++) {
        decoding[encoding[i]] = (byte) i;
      }
      return decoding;
    }

    /// <summary>
    /// Sets this coder up with a table from MakeTable: the encoding table makes an encoder, the
    /// decoding one a decoder (isEncoder says which one it is; the table alone decides the work).
    /// </summary>
    public void Init(bool isEncoder, byte[] table) {
      myTable = table;
    }

    /// <summary>
    /// Codes the text. With unicode each character takes two bytes (UTF-16), so the result has an
    /// even length; without it the text is taken as UTF-8.
    /// </summary>
    public byte[] Encode(string text, bool unicode) {
      var bytes = GetEncoding(unicode).GetBytes(text);
      for (var i = 0; i < bytes.Length; i++) {
        var low = (bytes[i] + i) & LOW_BITS;
        bytes[i] = (byte) ((bytes[i] & ~LOW_BITS) | myTable[low]);
      }
      return bytes;
    }

    /// <summary>
    /// Reads back text coded by Encode(text, unicode) with the same unicode flag.
    /// </summary>
    public string Decode(byte[] bytes, bool unicode) {
      var decoded = new byte[bytes.Length];
      for (var i = 0; i < bytes.Length; i++) {
        var low = (myTable[bytes[i] & LOW_BITS] - i) & LOW_BITS;
        decoded[i] = (byte) ((bytes[i] & ~LOW_BITS) | low);
      }
      return GetEncoding(unicode).GetString(decoded);
    }

    private static Encoding GetEncoding(bool unicode) {
      return unicode ? Encoding.Unicode : Encoding.UTF8;
    }
  }
}
