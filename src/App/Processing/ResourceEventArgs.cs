namespace App.Processing
{
	/// <summary>
	/// A resource added to or about to leave a resource list, with its position in the list.
	/// </summary>
	public class ResourceEventArgs : System.EventArgs
	{
		private readonly IPropertyNode myResource;
		private readonly int myIndex;

		public ResourceEventArgs(IPropertyNode resource, int index)
		{
			myResource = resource;
			myIndex = index;
		}

		public IPropertyNode GetResource()
		{
			return myResource;
		}

		public int GetIndex()
		{
			return myIndex;
		}
	}
}
