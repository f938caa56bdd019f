namespace App.Processing
{
	/// <summary>
	/// A property of a resource in a resource list changed: the resource, its position in the list
	/// and the property's id.
	/// </summary>
	public class ResourceChangedEventArgs : System.EventArgs
	{
		private readonly IPropertyNode myResource;
		private readonly int myIndex;
		private readonly int myPropertyId;

		public ResourceChangedEventArgs(IPropertyNode resource, int index, int propertyId)
		{
			myResource = resource;
			myIndex = index;
			myPropertyId = propertyId;
		}

		public IPropertyNode GetResource()
		{
			return myResource;
		}

		public int GetIndex()
		{
			return myIndex;
		}

		public int GetPropertyId()
		{
			return myPropertyId;
		}
	}
}
