using System;

namespace ni.utils.win32
{
	/// <summary>
	/// Called by user32's EnumThreadWindows for each window of the thread, with the lParam given to
	/// it; returning false stops the enumeration.
	/// </summary>
	public delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);
}
