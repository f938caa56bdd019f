/*
 * Little-endian byte order for the converter base: the least significant byte sits at the lowest
 * buffer index.
 */
namespace ni.utils.conversions
{
	public sealed class LittleEndianBitConverter : EndianBitConverter
	{	
		public override bool isLittleEndian()
		{
			return true;
		}

		public override Endianness Endianness
		{
			get
			{
				return Endianness.LittleEndian;
			}
		}

		protected override void copyBytesImpl(long value, int bytes, byte[] buffer, int index)
		{
			for (int i = 0; i < bytes; i++)
			{
				buffer[i + index] = (byte) (value & 255L);
				value >>= 8;
			}
		}

		/// <summary>
		/// Reads from the last byte of the range back to the first, shifting each in, so {0x02,
		/// 0x01} decodes to 0x0102; bytes are zero-extended, not sign-extended.
		/// </summary>
		protected override long fromBytes(byte[] buffer, int startIndex, int bytesToConvert)
		{
			long result = 0L;
			for (int i = 0; i < bytesToConvert; i++)
			{
				result = (result << 8) | buffer[startIndex + (bytesToConvert - 1) - i];
			}
			return result;
		}
	}
}
