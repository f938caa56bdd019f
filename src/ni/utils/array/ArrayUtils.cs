/*
 * Static helpers that parse space-delimited number strings into byte or int arrays and copy
 * element ranges between arrays of the same type. Parsing first counts delimiters to size the
 * result, then walks the string token by token. Each number must be followed by a space: "1 2 3 "
 * gives three entries.
 */
using ni.utils.math;

namespace ni.utils.array {
  public static class ArrayUtils {

    private const char NUMBER_DELIMITER = ' ';
    private const char STRING_DELIMITER = ':';

    public static byte[] parseByteArray(string source) {
      var result = new byte[calculateArraySize(source, NUMBER_DELIMITER)];
      var arrayIndex = 0;

      var beginIndex = 0;
      while (beginIndex < source.Length) {
        // Each token ends at the next space after beginIndex; the space itself is skipped by
        // moving past endIndex.
        var endIndex = source.IndexOf(NUMBER_DELIMITER, beginIndex);
        var length = endIndex - beginIndex;

        result[arrayIndex++] = byte.Parse(source.Substring(beginIndex, length));
        beginIndex = endIndex + 1;
      }

      return result;
    }

    public static int[] parseIntArray(string source) {
      var result = new int[calculateArraySize(source, NUMBER_DELIMITER)];
      var arrayIndex = 0;

      var beginIndex = 0;
      while (beginIndex < source.Length) {
        var endIndex = source.IndexOf(NUMBER_DELIMITER, beginIndex);
        var length = endIndex - beginIndex;

        // Same walk as the byte parser, with each token converted through NIMathUtils.
        result[arrayIndex++] = NIMathUtils.ParseToInt(source.Substring(beginIndex, length));
        beginIndex = endIndex + 1;
      }

      return result;
    }

    public static void copy(long[] src, int srcPos, long[] dest, int destPos, long length) {
      // Copies front to back, one element at a time. Out-of-range positions fail through the array
      // indexer.
      for (var i = 0; i < length; i++) {
        dest[i + destPos] = src[i + srcPos];
      }
    }

    public static void copy(int[] src, int srcPos, int[] dest, int destPos, int length) {
      for (var i = 0; i < length; i++) {
        dest[i + destPos] = src[i + srcPos];
      }
    }

    public static void copy(byte[] src, int srcPos, byte[] dest, int destPos, int length) {
      for (var i = 0; i < length; i++) {
        dest[i + destPos] = src[i + srcPos];
      }
    }
    

    #region PRIVATE

    /// <summary>
    /// The count equals the number of tokens only when every token, including the last, ends with
    /// the delimiter.
    /// </summary>
    private static int calculateArraySize(string source, char delimiter) {
      var result = 0;

      for (var i = 0; i < source.Length; i++) {
        if (source[i] == delimiter) {
          result++;
        }
      }

      return result;
    }

    #endregion
  }
}
