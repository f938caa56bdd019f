namespace WorkNodes
{
	/// <summary>
	/// A resource was asked for by an id whose resource has been deleted from the store
	/// (ResourceStore.GetResource).
	/// </summary>
	public class DeletedResourceException : global::App.Processing.ResourceException
	{
		private readonly int _resourceId = -1;

		/// <summary> The id stays -1 when only a message is given. </summary>
		public DeletedResourceException(string message) : base(message)
		{
		}

		public DeletedResourceException(int resourceId, string message) : base(message)
		{
			_resourceId = resourceId;
		}

		public int GetResourceId()
		{
			return _resourceId;
		}
	}
}
