/*
 * Wraps user32 calls to enumerate a thread's windows, read their rectangle, visibility, class name
 * and title. The managed wrappers size a buffer, call the native function and cut the result to
 * the returned length.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ni.utils.win32
{
	public static class Window
	{
		[DllImport("user32.dll")]
		public static extern bool EnumThreadWindows(uint dwThreadId, EnumThreadDelegate lpfn, IntPtr lParam);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool GetWindowRect(IntPtr hwnd, out RECT lpRect);

		[DllImport("user32.dll")]
		public static extern bool IsWindowVisible(IntPtr hWnd);

		/// <summary>
		/// The buffer holds up to 256 characters; the returned length trims the unused capacity,
		/// and a zero return yields an empty string.
		/// </summary>
		public static string GetClassName(IntPtr hWnd)
		{
			int capacity = 256;
			StringBuilder stringBuilder = new StringBuilder(capacity);
			int length = Window.GetClassName(hWnd, stringBuilder, capacity);
			return stringBuilder.ToString(0, length);
		}

		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

		public static string GetWindowText(IntPtr hWnd)
		{
			int windowTextLength = Window.GetWindowTextLength(hWnd);
			// Two extra characters leave room for the terminator, and the text is cut to the count
			// actually copied, so the string never includes unused buffer space.
			int capacity = windowTextLength + 2;
			StringBuilder stringBuilder = new StringBuilder(capacity);
			int length = Window.GetWindowText(hWnd, stringBuilder, capacity);
			return stringBuilder.ToString(0, length);
		}

		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern int GetWindowTextLength(IntPtr hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
	}
}
