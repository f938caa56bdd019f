namespace WorkNodes
{
	/// <summary>
	/// A resource was asked for by an id that no resource of the store ever had
	/// (ResourceStore.GetResource).
	/// </summary>
	public class InvalidResourceException : global::App.Processing.ResourceException
	{
		private readonly int _resourceId;

		public InvalidResourceException(int resourceId, string message) : base(message)
		{
			_resourceId = resourceId;
		}

		public int GetResourceId()
		{
			return _resourceId;
		}
	}
}
