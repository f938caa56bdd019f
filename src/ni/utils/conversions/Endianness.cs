namespace ni.utils.conversions
{
	/// <summary>
	/// Byte order of a multi-byte value: least significant byte first, or most significant first.
	/// </summary>
	public enum Endianness
	{
		LittleEndian,
		BigEndian
	}
}
