namespace App.Processing
{
	/// <summary>
	/// A resource of the resource store is missing, of the wrong type, or out of step with a list
	/// that holds it.
	/// </summary>
	public class ResourceException : System.Exception
	{
		public ResourceException(string message) : base(message) { }
	}
}
