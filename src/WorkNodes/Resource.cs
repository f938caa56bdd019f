using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using App.Processing;
using ni.db.resources;

namespace WorkNodes
{
	/// <summary>
	/// One resource of the store (ResourceStore): its id, its type name, a display name, the
	/// values of its properties by property id, and its links to other resources, each link of a
	/// link type (a property id) and going from one resource to another. The by-name members
	/// take the id of the property with that name.
	/// </summary>
	internal class Resource : IPropertyNode
	{
		private readonly ResourceStore _store;
		private readonly int _id;
		private readonly string _type;
		private string _displayName = string.Empty;

		private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

		// ids of the linked resources by link type: the links from this resource, and those to it
		private readonly Dictionary<int, List<int>> _linksFrom = new Dictionary<int, List<int>>();
		private readonly Dictionary<int, List<int>> _linksTo = new Dictionary<int, List<int>>();

		// the properties changed since Reset; null outside an update
		private List<int> _changedProps;

		internal Resource(ResourceStore store, int id, string type)
		{
			_store = store;
			_id = id;
			_type = type;
		}

		/// <summary> The resource's id, by which the store and the resource lists keep it. </summary>
		public int GetCount()
		{
			return _id;
		}

		/// <summary> The resource's type name. </summary>
		public string GetName()
		{
			return _type;
		}

		/// <summary> The id of the resource's type. </summary>
		public int GetIndex()
		{
			return _store.GetResourceTypeId(_type);
		}

		/// <summary> The display name; empty until SetName. </summary>
		public string GetPath()
		{
			return _displayName;
		}

		public void SetName(string name)
		{
			_displayName = name;
		}

		/// <summary> The property values, as pairs of property id and value. </summary>
		public IEnumerableCounted GetEnumerable()
		{
			return new ValueList(_values);
		}

		public void SetValue(string name, object value)
		{
			SetValueAt(_store.GetPropertyId(name), value);
		}

		/// <summary> The property takes the type of the value: Int for an int, String otherwise. </summary>
		public void SetValueAt(int index, object value)
		{
			_values[index] = value;
			_store.SetPropertyType(index, value is int ? PropType.Int : PropType.String);
			OnChanged(index);
		}

		public void Remove(string name)
		{
			RemoveAt(_store.GetPropertyId(name));
		}

		/// <summary> Removes the value of the property and the links of that type. </summary>
		public void RemoveAt(int index)
		{
			_values.Remove(index);
			foreach (int id in LinkIds(index, true, true))
			{
				DetachAt(index, _store.GetResource(id));
			}
			OnChanged(index);
		}

		public void Attach(string name, IPropertyNode child)
		{
			AttachAt(_store.GetPropertyId(name), child);
		}

		/// <summary> Links this resource to child with a link of that type; a link made twice is kept once. </summary>
		public void AttachAt(int index, IPropertyNode child)
		{
			Resource target = (Resource)child;
			if (!AddId(_linksFrom, index, target._id))
			{
				return;
			}
			AddId(target._linksTo, index, _id);
			_store.SetPropertyType(index, PropType.Link);
			OnChanged(index);
			target.OnChanged(index);
		}

		public void Detach(string name, IPropertyNode child)
		{
			DetachAt(_store.GetPropertyId(name), child);
		}

		/// <summary> Removes the link of that type between this resource and child, whichever way it goes. </summary>
		public void DetachAt(int index, IPropertyNode child)
		{
			Resource other = (Resource)child;
			bool removed = RemoveId(_linksFrom, index, other._id) & RemoveId(other._linksTo, index, _id);
			removed |= RemoveId(_linksTo, index, other._id) & RemoveId(other._linksFrom, index, _id);
			if (removed)
			{
				OnChanged(index);
				other.OnChanged(index);
			}
		}

		/// <summary> Null when the property has no value. </summary>
		public object GetValueAt(int index)
		{
			object value;
			_values.TryGetValue(index, out value);
			return value;
		}

		public object GetValue(string name)
		{
			return GetValueAt(_store.GetPropertyId(name));
		}

		public string GetText(string name)
		{
			return GetTextAt(_store.GetPropertyId(name));
		}

		public string GetTextAt(int index)
		{
			return (string)GetValueAt(index);
		}

		public int GetInt(string name)
		{
			return GetIntAt(_store.GetPropertyId(name));
		}

		/// <summary> A property without a value fails the unboxing, as for dates and doubles. </summary>
		public int GetIntAt(int index)
		{
			return (int)GetValueAt(index);
		}

		public DateTime GetDate(string name)
		{
			return GetDateAt(_store.GetPropertyId(name));
		}

		public DateTime GetDateAt(int index)
		{
			return (DateTime)GetValueAt(index);
		}

		public double GetDouble(string name)
		{
			return GetDoubleAt(_store.GetPropertyId(name));
		}

		public double GetDoubleAt(int index)
		{
			return (double)GetValueAt(index);
		}

		public Stream OpenStream(string name)
		{
			return OpenStreamAt(_store.GetPropertyId(name));
		}

		public Stream OpenStreamAt(int index)
		{
			return (Stream)GetValueAt(index);
		}

		public IPropertyNode GetChild(string name)
		{
			return GetChildAt(_store.GetPropertyId(name));
		}

		/// <summary> The first resource linked with a link of that type, or null. </summary>
		public IPropertyNode GetChildAt(int index)
		{
			foreach (int id in LinkIds(index, true, true))
			{
				return _store.GetResource(id);
			}
			return null;
		}

		public string GetLabel(string name)
		{
			return GetLabelAt(_store.GetPropertyId(name));
		}

		/// <summary>
		/// For a link type, the display names of the linked resources, joined by ", "; otherwise
		/// the value as text, empty when there is none.
		/// </summary>
		public string GetLabelAt(int index)
		{
			if (_store.GetPropertyType(index) == PropType.Link)
			{
				List<string> names = new List<string>();
				foreach (int id in LinkIds(index, true, true))
				{
					names.Add(_store.GetResource(id).GetPath());
				}
				return string.Join(", ", names);
			}
			object value = GetValueAt(index);
			if (value == null)
			{
				return string.Empty;
			}
			return value.ToString();
		}

		public IPropertyCollection SelectSet(string resourceType, string name)
		{
			return SelectSet(resourceType, _store.GetPropertyId(name));
		}

		/// <summary>
		/// The resources linked with links of that type, whichever way they go; a resource type
		/// other than null keeps only the resources of that type.
		/// </summary>
		public IPropertyCollection SelectSet(string resourceType, int index)
		{
			return Links(resourceType, index, true, true, false);
		}

		public IPropertyCollection SelectSubset(string resourceType, string name)
		{
			return SelectSubset(resourceType, _store.GetPropertyId(name));
		}

		/// <summary> As SelectSet, the links from this resource only. </summary>
		public IPropertyCollection SelectSubset(string resourceType, int index)
		{
			return Links(resourceType, index, true, false, false);
		}

		public IPropertyCollection SelectRange(string resourceType, string name)
		{
			return SelectRange(resourceType, _store.GetPropertyId(name));
		}

		/// <summary> As SelectSet, the links to this resource only. </summary>
		public IPropertyCollection SelectRange(string resourceType, int index)
		{
			return Links(resourceType, index, false, true, false);
		}

		public IPropertyCollection SelectFiltered(string resourceType, string name)
		{
			return SelectFiltered(resourceType, _store.GetPropertyId(name));
		}

		/// <summary> As SelectSet, as a live list. </summary>
		public IPropertyCollection SelectFiltered(string resourceType, int index)
		{
			return Links(resourceType, index, true, true, true);
		}

		public IPropertyCollection SelectOrdered(string resourceType, string name)
		{
			return SelectOrdered(resourceType, _store.GetPropertyId(name));
		}

		/// <summary> As SelectSubset, as a live list. </summary>
		public IPropertyCollection SelectOrdered(string resourceType, int index)
		{
			return Links(resourceType, index, true, false, true);
		}

		public IPropertyCollection SelectGrouped(string resourceType, string name)
		{
			return SelectGrouped(resourceType, _store.GetPropertyId(name));
		}

		/// <summary> As SelectRange, as a live list. </summary>
		public IPropertyCollection SelectGrouped(string resourceType, int index)
		{
			return Links(resourceType, index, false, true, true);
		}

		/// <summary> The link types this resource has links of. </summary>
		public ArrayList ToList()
		{
			ArrayList types = new ArrayList();
			AddLinkTypes(_linksFrom, types);
			AddLinkTypes(_linksTo, types);
			return types;
		}

		public bool Contains(string name)
		{
			return ContainsIndex(_store.GetPropertyId(name));
		}

		/// <summary> True when the property has a value or the resource has links of that type. </summary>
		public bool ContainsIndex(int index)
		{
			if (GetValueAt(index) != null)
			{
				return true;
			}
			foreach (int id in LinkIds(index, true, true))
			{
				return true;
			}
			return false;
		}

		public bool HasChild(string name, IPropertyNode child)
		{
			return HasChild(_store.GetPropertyId(name), child);
		}

		/// <summary> True when child is linked with a link of that type, whichever way it goes. </summary>
		public bool HasChild(int index, IPropertyNode child)
		{
			foreach (int id in LinkIds(index, true, true))
			{
				if (id == child.GetCount())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary> Deletes the resource from the store. </summary>
		public void Clear()
		{
			_store.DeleteResource(this);
		}

		/// <summary>
		/// Starts an update: the properties set until Commit are announced then, once each
		/// (ResourceStore's Updated).
		/// </summary>
		public void Reset()
		{
			if (_changedProps == null)
			{
				_changedProps = new List<int>();
			}
		}

		/// <summary> Ends the update that CreateResource or Reset started; outside one it does nothing. </summary>
		public void Commit()
		{
			if (_changedProps == null)
			{
				return;
			}
			List<int> changed = _changedProps;
			_changedProps = null;
			foreach (int propId in changed)
			{
				_store.OnResourceUpdated(this, propId);
			}
		}

		/// <summary> A list holding this resource alone. </summary>
		public IPropertyCollection GetCollection()
		{
			return new global::Components.EntityPositions(this, false);
		}

		/// <summary> A live list holding this resource alone. </summary>
		public IPropertyCollection GetCollectionCopy()
		{
			return new global::Components.EntityPositions(this, true);
		}

		/// <summary> Drops every link between this resource and others, on both sides. </summary>
		internal void Unlink()
		{
			foreach (KeyValuePair<int, List<int>> links in _linksFrom)
			{
				foreach (int id in links.Value)
				{
					RemoveId(((Resource)_store.GetResource(id))._linksTo, links.Key, _id);
				}
			}
			foreach (KeyValuePair<int, List<int>> links in _linksTo)
			{
				foreach (int id in links.Value)
				{
					RemoveId(((Resource)_store.GetResource(id))._linksFrom, links.Key, _id);
				}
			}
			_linksFrom.Clear();
			_linksTo.Clear();
		}

		private void OnChanged(int propId)
		{
			if (_changedProps != null && !_changedProps.Contains(propId))
			{
				_changedProps.Add(propId);
			}
			_store.OnPropertyChanged(this, propId, _changedProps != null);
		}

		/// <summary> A copy of the ids, so that the links may change while it is walked. </summary>
		private List<int> LinkIds(int linkType, bool from, bool to)
		{
			List<int> ids = new List<int>();
			List<int> found;
			if (from && _linksFrom.TryGetValue(linkType, out found))
			{
				ids.AddRange(found);
			}
			if (to && _linksTo.TryGetValue(linkType, out found))
			{
				foreach (int id in found)
				{
					if (!ids.Contains(id))
					{
						ids.Add(id);
					}
				}
			}
			return ids;
		}

		private IPropertyCollection Links(string resourceType, int linkType, bool from, bool to, bool live)
		{
			List<int> ids = new List<int>();
			foreach (int id in LinkIds(linkType, from, to))
			{
				if (resourceType == null || _store.GetResource(id).GetName() == resourceType)
				{
					ids.Add(id);
				}
			}
			return new LinkedResourceList(ids, live);
		}

		private static bool AddId(Dictionary<int, List<int>> links, int linkType, int id)
		{
			List<int> ids;
			if (!links.TryGetValue(linkType, out ids))
			{
				ids = new List<int>();
				links.Add(linkType, ids);
			}
			if (ids.Contains(id))
			{
				return false;
			}
			ids.Add(id);
			return true;
		}

		private static bool RemoveId(Dictionary<int, List<int>> links, int linkType, int id)
		{
			List<int> ids;
			if (!links.TryGetValue(linkType, out ids) || !ids.Remove(id))
			{
				return false;
			}
			if (ids.Count == 0)
			{
				links.Remove(linkType);
			}
			return true;
		}

		private static void AddLinkTypes(Dictionary<int, List<int>> links, ArrayList types)
		{
			foreach (int linkType in links.Keys)
			{
				if (!types.Contains(linkType))
				{
					types.Add(linkType);
				}
			}
		}

		/// <summary> The property values of a resource, counted and walked as pairs of id and value. </summary>
		private class ValueList : IEnumerableCounted
		{
			private readonly Dictionary<int, object> _values;

			internal ValueList(Dictionary<int, object> values)
			{
				_values = values;
			}

			public int GetCount()
			{
				return _values.Count;
			}

			public IEnumerator GetIterator()
			{
				return _values.GetEnumerator();
			}
		}
	}
}
