namespace rescueteam
{
	/// <summary>
	/// Kind of worker that can be trained or bought; data names it in "workerType" (People when
	/// missing).
	/// </summary>
	public enum WorkerType
	{
		People,
		Technic
	}
}
