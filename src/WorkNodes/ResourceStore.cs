using System;
using System.Collections.Generic;

using ni.db.resources;

namespace WorkNodes
{
	/// <summary>
	/// The one store of resources (Resource), kept in memory: resources by id, the properties
	/// they hold by id and name, and the events that resource lists (ResourceList) follow.
	/// </summary>
	internal class ResourceStore
	{
		private static ResourceStore _instance;

		private readonly Dictionary<int, Resource> _resources = new Dictionary<int, Resource>();
		private int _nextResourceId;

		private readonly List<string> _propNames = new List<string>();
		private readonly List<PropType> _propTypes = new List<PropType>();
		private readonly Dictionary<string, int> _propIds = new Dictionary<string, int>();

		private readonly List<string> _typeNames = new List<string>();

		/// <summary> A property of a resource was set, or a link of it added or removed. </summary>
		private event global::App.Processing.PropertyEventHandler PropertyChanged;
		/// <summary> Raised before a resource is deleted, with the resource as the sender. </summary>
		private event EventHandler Deleting;
		/// <summary> A property of a resource was set outside an update (Reset ... Commit). </summary>
		private event global::App.Processing.ResourceEventHandler Changed;
		/// <summary> Raised on Commit, once for each property set during the update. </summary>
		private event global::App.Processing.ResourceEventHandler Updated;

		public static ResourceStore GetInstance()
		{
			if (_instance == null)
			{
				_instance = new ResourceStore();
			}
			return _instance;
		}

		public void SubscribePropertyChanged(global::App.Processing.PropertyEventHandler handler)
		{
			PropertyChanged += handler;
		}

		public void UnsubscribePropertyChanged(global::App.Processing.PropertyEventHandler handler)
		{
			PropertyChanged -= handler;
		}

		public void SubscribeDeleting(EventHandler handler)
		{
			Deleting += handler;
		}

		public void UnsubscribeDeleting(EventHandler handler)
		{
			Deleting -= handler;
		}

		public void SubscribeChanged(global::App.Processing.ResourceEventHandler handler)
		{
			Changed += handler;
		}

		public void UnsubscribeChanged(global::App.Processing.ResourceEventHandler handler)
		{
			Changed -= handler;
		}

		public void SubscribeUpdated(global::App.Processing.ResourceEventHandler handler)
		{
			Updated += handler;
		}

		public void UnsubscribeUpdated(global::App.Processing.ResourceEventHandler handler)
		{
			Updated -= handler;
		}

		/// <summary>
		/// A new resource of the type, with the next id. It is in an update until its Commit, so
		/// the properties set before that are announced together (Updated).
		/// </summary>
		public global::App.Processing.IPropertyNode CreateResource(string typeName)
		{
			GetResourceTypeId(typeName);
			Resource resource = new Resource(this, _nextResourceId++, typeName);
			_resources[resource.GetCount()] = resource;
			resource.Reset();
			return resource;
		}

		/// <summary>
		/// Throws DeletedResourceException for the id of a deleted resource, and
		/// InvalidResourceException for an id that was never given out.
		/// </summary>
		public global::App.Processing.IPropertyNode GetResource(int id)
		{
			Resource resource;
			if (_resources.TryGetValue(id, out resource))
			{
				return resource;
			}
			if (id >= 0 && id < _nextResourceId)
			{
				throw new DeletedResourceException(id, "The resource with ID=" + id.ToString() + " has been deleted");
			}
			throw new InvalidResourceException(id, "There is no resource with ID=" + id.ToString());
		}

		/// <summary>
		/// The id of the property with that name. A name not asked for before becomes a new
		/// property, with the next id.
		/// </summary>
		public int GetPropertyId(string name)
		{
			int id;
			if (!_propIds.TryGetValue(name, out id))
			{
				id = _propNames.Count;
				_propNames.Add(name);
				_propTypes.Add(PropType.String);
				_propIds.Add(name, id);
			}
			return id;
		}

		public string GetPropertyName(int id)
		{
			return _propNames[id];
		}

		/// <summary>
		/// Link for a property that links resources, Int for one last given a whole number, String
		/// otherwise.
		/// </summary>
		public PropType GetPropertyType(int id)
		{
			return _propTypes[id];
		}

		internal void SetPropertyType(int id, PropType type)
		{
			_propTypes[id] = type;
		}

		/// <summary> The id of a resource type name; a new name gets the next id. </summary>
		internal int GetResourceTypeId(string typeName)
		{
			int id = _typeNames.IndexOf(typeName);
			if (id < 0)
			{
				id = _typeNames.Count;
				_typeNames.Add(typeName);
			}
			return id;
		}

		internal void OnPropertyChanged(Resource resource, int propId, bool inUpdate)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(resource, new global::App.Processing.ResourceUpdateArgs(resource, propId));
			}
			if (!inUpdate && Changed != null)
			{
				Changed(resource, new global::App.Processing.ResourceUpdateArgs(resource, propId));
			}
		}

		internal void OnResourceUpdated(Resource resource, int propId)
		{
			if (Updated != null)
			{
				Updated(resource, new global::App.Processing.ResourceUpdateArgs(resource, propId));
			}
		}

		/// <summary>
		/// Listeners hear of the deletion while the resource can still be read; then its links are
		/// dropped and its id is no longer found.
		/// </summary>
		internal void DeleteResource(Resource resource)
		{
			if (Deleting != null)
			{
				Deleting(resource, EventArgs.Empty);
			}
			resource.Unlink();
			_resources.Remove(resource.GetCount());
		}
	}
}
