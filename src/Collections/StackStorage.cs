namespace Collections
{
	/// <summary>
	/// Read-only view of a stack (ObjectPool) addressed by position from the bottom, as a debug
	/// panel lists a thought's call stack.
	/// </summary>
	public interface StackStorage<T>
	{
		int count();

		T get(int index);
	}
}
