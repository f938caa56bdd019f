/*
 * Builds a paired encoder and decoder at construction from a 32-entry table, uses the encoder to
 * write text to a file and the decoder to read it back. If reading or decoding throws, the decoder
 * path returns the file's whole contents, trimmed.
 */
using System;
using System.Text;
using Collections;
using Animation2;

namespace App {
  public class Crypter {
    private readonly ByteCoder myEncoder = new ByteCoder();
    private readonly ByteCoder myDecoder = new ByteCoder();
    
    
    public Crypter() {
      // Table entries are simply the byte values 0 through 31.
      var dictionary = new byte[32];
      for (var i = 0; i < dictionary.Length; i++) {
        dictionary[i] = (byte) i;
      }

      var leftFactors = ByteCoder.MakeTable(dictionary, false); //first array is for decoding
      var rightFactors = ByteCoder.MakeTable(dictionary, true); //second array is for encoding

      myDecoder.Init(false, leftFactors);
      myEncoder.Init(true, rightFactors);
    }

    public void EncryptToFile(string path, string text) {
      var stream = new TextFileWriter(path, Encoding.UTF8);
      var bytes = myEncoder.Encode(text, true);
      stream.WriteBytes(bytes, 0, bytes.Length);
    }

    public string DecryptStream(TextFileWriter file) {
      var length = file.GetLength();
      try {
        var bytes = file.ReadBytes(0, (int) length);
        // A nonzero odd byte count is rejected; the throw lands in the catch below, so such files
        // come back as their raw trimmed text.
        if (length > 0 && length % 2 != 0) {
          throw new GameDataException("wrong encrypted string");
        }

        return myDecoder.Decode(bytes, true);
      }
      catch (Exception) {
        return file.ReadAll().Trim();
      }
    }
  }
}
