namespace ni.utils.conversions
{
	/// <summary>
	/// Converts between integers and bytes in one byte order, which each subclass fixes.
	/// </summary>
	public abstract class EndianBitConverter
	{
		public abstract bool isLittleEndian();

		public abstract Endianness Endianness { get; }

		/// <summary>
		/// Writes the low bytes of value, bytes of them, into buffer from index on.
		/// </summary>
		protected abstract void copyBytesImpl(long value, int bytes, byte[] buffer, int index);

		/// <summary>
		/// Reads bytesToConvert bytes of buffer from startIndex on as one value.
		/// </summary>
		protected abstract long fromBytes(byte[] buffer, int startIndex, int bytesToConvert);
	}
}
