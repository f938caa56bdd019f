/*
 * Big-endian byte order for the converter base: the most significant byte sits at the lowest
 * buffer index.
 */
namespace ni.utils.conversions
{
	public sealed class BigEndianBitConverter : EndianBitConverter
	{
		public override bool isLittleEndian()
		{
			return false;
		}

		public override Endianness Endianness
		{
			get
			{
				return Endianness.BigEndian;
			}
		}

		/// <summary>
		/// Writes from the last slot backward, low byte first, so 0x0102 with bytes 2 gives
		/// buffer[index] = 0x01 and buffer[index + 1] = 0x02; higher bytes beyond the count are
		/// dropped.
		/// </summary>
		protected override void copyBytesImpl(long value, int bytes, byte[] buffer, int index)
		{
			int lastIndex = index + bytes - 1;
			for (int i = 0; i < bytes; i++)
			{
				buffer[lastIndex - i] = (byte) (value & 255L);
				value >>= 8;
			}
		}

		protected override long fromBytes(byte[] buffer, int startIndex, int bytesToConvert)
		{
			long result = 0L;
			for (int i = 0; i < bytesToConvert; i++)
			{
				result = (result << 8) | buffer[startIndex + i];
			}
			return result;
		}
	}
}
