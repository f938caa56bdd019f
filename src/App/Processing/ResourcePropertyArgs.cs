namespace App.Processing
{
	/// <summary>
	/// The resource store's news that a property of a resource was set: the resource and the
	/// property's id.
	/// </summary>
	public class ResourcePropertyArgs : System.EventArgs
	{
		private readonly IPropertyNode myResource;
		private readonly int myPropertyId;

		public ResourcePropertyArgs(IPropertyNode resource, int propertyId)
		{
			myResource = resource;
			myPropertyId = propertyId;
		}

		public IPropertyNode GetResource()
		{
			return myResource;
		}

		public int GetPropertyId()
		{
			return myPropertyId;
		}
	}
}
