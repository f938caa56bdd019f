namespace App.Processing
{
	/// <summary>
	/// The resource store's news that a property of a resource was set, or that the resource was
	/// changed or updated: the resource and the id of the property concerned.
	/// </summary>
	public class ResourceUpdateArgs : System.EventArgs
	{
		private readonly IPropertyNode myResource;
		private readonly int myPropertyId;

		public ResourceUpdateArgs(IPropertyNode resource, int propertyId)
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
