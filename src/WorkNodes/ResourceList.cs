using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using ni.db;
using ni.db.resources;

namespace WorkNodes
{
	/// <summary>
	/// A list of loaded resources
	/// </summary>
	public abstract class ResourceList : global::App.Processing.IPropertyCollection, IDisposable, System.Collections.IEnumerable
	{
		/// <summary>
		/// Raised after a key is inserted, outside the lock, with the new position. Handlers passed
		/// to SubscribeChanged receive this event.
		/// </summary>
		private event global::App.Processing.PropValueHandler ResourceAdded;
		/// <summary>
		/// Raised before a key is removed, while its position still holds it. Handlers passed to
		/// SubscribeRemoved receive this event.
		/// </summary>
		private event global::App.Processing.PropValueHandler ResourceDeleting;
		/// <summary>
		/// Raised for property changes of listed resources only. Handlers passed to SubscribeAdded
		/// receive this event.
		/// </summary>
		private event global::App.Processing.ChildEventHandler ResourceChanged;

		public void SubscribeChanged(global::App.Processing.PropValueHandler handler)
		{
			ResourceAdded += handler;
		}

		public void UnsubscribeChanged(global::App.Processing.PropValueHandler handler)
		{
			ResourceAdded -= handler;
		}

		public void SubscribeRemoved(global::App.Processing.PropValueHandler handler)
		{
			ResourceDeleting += handler;
		}

		public void UnsubscribeRemoved(global::App.Processing.PropValueHandler handler)
		{
			ResourceDeleting -= handler;
		}

		public void SubscribeAdded(global::App.Processing.ChildEventHandler handler)
		{
			ResourceChanged += handler;
		}

		public void UnsubscribeAdded(global::App.Processing.ChildEventHandler handler)
		{
			ResourceChanged -= handler;
		}

		public IEnumerator GetEnumerator()
		{
			return new ResourceEnumerator(_list.GetEnumerator());
		}

		/// <summary>
		/// List of resource keys. May be an invalid key for a deleted resource.
		/// </summary>
		protected global::Collections.IntSet _list;
		protected PropertySortComparer _lastComparer;

		private bool _isLive;

		protected ResourceList()
		{
			_list = new global::Collections.IntSet();
			_isLive = false;
		}

		/// <summary>
		/// A list built with needSubscription follows store changes and is live until disposed;
		/// otherwise it stays a static snapshot.
		/// </summary>
		protected ResourceList(bool needSubscription)
		{
			_list = new global::Collections.IntSet();
			if(needSubscription){
				Subscribe();
			}else{
				_isLive = false;
			}
		}

		protected void Subscribe()
		{
			_isLive = true;
			ResourceStore.GetInstance().SubscribePropertyChanged(new global::App.Processing.PropertyEventHandler(HandlePropertyChanged));
			ResourceStore.GetInstance().SubscribeDeleting(new EventHandler(HandleResourceDeleting));
			// The same handler serves both store events, so a changed or an updated resource is
			// treated alike.
			ResourceStore.GetInstance().SubscribeChanged(new global::App.Processing.ResourceEventHandler(OnResourceUpdated));
			ResourceStore.GetInstance().SubscribeUpdated(new global::App.Processing.ResourceEventHandler(OnResourceUpdated));
		}

		/// <summary>
		/// Add a resource to the list at its sorted position and notify any listeners
		/// </summary>
		/// <param name="newResource">The resource that has been added to the list</param>
		protected void AddResource(global::App.Processing.IPropertyNode newResource)
		{
			int ind;
			lock(this)
			{
				// The position is found and the key inserted under one lock, so no other insert
				// can shift the slot in between.
				ind = FindPosition(newResource);
				_list.Add(ind, newResource.GetCount());
			}
			// Listeners are called outside the lock.
			Notify(newResource, ind);
		}

		/// <summary>
		/// Add a resource to the list at its sorted position and notify any listeners
		/// </summary>
		/// <param name="newResourceKey">The key of the resource to add</param>
		protected void AddResourceById(int newResourceKey)
		{
			int newInd;
			lock(this)
			{
				// An unsorted list always appends; only a sorted list needs the resource itself to
				// find a slot.
				newInd = _list.Count;
				if (_lastComparer != null)
				{
					newInd = FindPosition(ResourceStore.GetInstance().GetResource(newResourceKey));
				}
				_list.Add(newInd, newResourceKey);
			}
			if (ResourceAdded != null)
			{
				ResourceAdded(this, new global::App.Processing.ResourceEventArgs(ResourceStore.GetInstance().GetResource(newResourceKey), newInd));
			}
		}

		/// <summary>
		/// Notify listeners that a resource has been added
		/// </summary>
		/// <param name="newResource">The resource that has been added to the list</param>
		private void Notify(global::App.Processing.IPropertyNode newResource, int ind)
		{
			if(ResourceAdded != null)
			{
				ResourceAdded(this, new global::App.Processing.ResourceEventArgs(newResource, ind));
			}
		}

		/// <summary>
		/// Bulk add without locking, without sort positions and without raising any event.
		/// </summary>
		protected void AddResources(ICollection keysToAdd)
		{
			_list.Add(keysToAdd);
		}

		private void HandlePropertyChanged(object sender, global::App.Processing.ResourceUpdateArgs e)
		{
			if (ResourceChanged != null)
			{
				// This path only reports the change; repositioning is done by OnResourceUpdated.
				int ind = IndexOfResource(e.GetResource());
				if (ind >= 0)
				{
					ResourceChanged(this, new global::App.Processing.ResourceChangedEventArgs(e.GetResource(), ind, e.GetPropertyId()));
				}
			}
		}

		/// <summary>
		/// Notify listeners that a resource has been deleted. The sorted list must still contain the item at its old location
		/// </summary>
		/// <param name="deletedResource">The resource that has been deleted from the list</param>
		internal protected void ReindexResource(global::App.Processing.IPropertyNode deletedResource)
		{
			lock(this)
			{
				int ind = IndexOfKey(deletedResource.GetCount());
				if(ind >= 0)
				{
					RemoveResourceAt(deletedResource, ind);
				}
			}
		}

		/// <summary>
		/// Notify listeners that a resource is about to be removed, then remove it from the list
		/// </summary>
		/// <param name="resourceToBeDeleted">The resource to remove from the list</param>
		/// <param name="position">The position in the list of the resource to remove</param>
		protected void RemoveResourceAt(global::App.Processing.IPropertyNode resourceToBeDeleted, int position)
		{
			try
			{
				// Listeners run first and may still read the item at this position. The key is
				// removed even if a listener throws.
				if (ResourceDeleting != null)
				{
					ResourceDeleting(this, new global::App.Processing.ResourceEventArgs(resourceToBeDeleted, position));
				}
			}
			finally
			{
				_list.RemoveAt(position);
			}
		}

		public int IndexOf(global::App.Processing.IPropertyNode newResource)
		{
			return IndexOfKey(newResource.GetCount());
		}

		public int IndexOfKey(int key)
		{
			lock (this)
			{
				// QuickIndexOf is used only when the list is sorted by ascending ID alone; every
				// other order falls back to IndexOf.
				if (_lastComparer != null && _lastComparer.IsIdOnly() && _lastComparer.IsAscending())
				{
					return _list.QuickIndexOf(key);
				}
				return _list.IndexOf(key);
			}
		}

		/// <summary>
		/// Notify listeners that a resource has changed. Also update sorted lists as required.
		/// - Trigger a PropertyChanged action
		/// - Update sort order if this list is sorted
		/// </summary>
		protected virtual void OnResourceUpdated(object sender, global::App.Processing.ResourceUpdateArgs e)
		{
			// Nothing to do when no one listens and the order cannot be affected.
			if ((ResourceChanged != null) || (_lastComparer != null))
			{
				RefreshResource(e.GetResource(), e.GetPropertyId());
			}
		}

		/// <summary>
		/// Notify listeners that a resource has changed. Also update sorted lists as required.
		/// - Trigger a PropertyChanged action
		/// - Update sort order if this list is sorted
		/// </summary>
		protected void RefreshResource(global::App.Processing.IPropertyNode newResource, int propId)
		{
			int ind = IndexOfResource(newResource);
			if(ind >= 0)
			{
				NotifyResourceChanged(newResource, ind, propId);
			}
		}

		/// <summary>
		/// Notify that a resource has changed, and reposition if necessary
		/// </summary>
		/// <param name="ind">The position of this resource in the list</param>
		protected void NotifyResourceChanged(global::App.Processing.IPropertyNode newResource, int ind, int propId)
		{
			if (ResourceChanged != null)
			{
				ResourceChanged(this, new global::App.Processing.ResourceChangedEventArgs(newResource, ind, propId));
			}

			// Only the two neighbours are checked. Example: ascending values 1, 5, 9 with 5
			// changed to 10 gives after > 0, so the item is removed and reinserted at index 2.
			if (_lastComparer != null)
			{		// check to see if we need to resort
				int before = 0;
				int after = 0;
				if (ind > 0)
				{
					before = _lastComparer.CompareResources(GetItem(ind - 1), newResource);
				}
				if (ind < _list.Count - 1)
				{
					after = _lastComparer.CompareResources(newResource, GetItem(ind + 1));
				}

				// If before or after are out of order, then we need to resort
				if (before > 0 || after > 0)
				{
					int newInd;
					lock(this)
					{
						// Removal comes before FindPosition so the search does not see the stale
						// entry. Listeners get a delete event at the old index, then an add event
						// at the new one.
						RemoveResourceAt(newResource, ind);
						newInd = FindPosition(newResource);
						_list.Add(newInd, newResource.GetCount());
					}
					Notify(newResource, newInd);
				}
			}
		}

		protected internal virtual int IndexOfResource(global::App.Processing.IPropertyNode newResource)
		{
			return IndexOf(newResource);
		}

		protected internal virtual bool IsFiltered()
		{
			return false;
		}

		public int GetCount()
		{
			return _list.Count;
		}

		/// <summary>
		/// Return the resource at a given index, applying any sorting as appropriate
		/// </summary>
		public global::App.Processing.IPropertyNode GetItem(int index)
		{
			try
			{
				// A key whose resource can no longer be loaded is reported as a
				// DeletedResourceException carrying the key.
				return ResourceStore.GetInstance().GetResource(_list.GetAt(index));
			}
			catch(global::App.Processing.ResourceException)
			{
				throw new DeletedResourceException("The resource with ID=" + _list.GetAt(index).ToString() + " has been deleted");
			}
		}

		/// <summary>
		/// Returns the internal set itself; changes made through it change this list.
		/// </summary>
		public ICollection GetItems()
		{
			return _list;
		}

		protected internal global::Collections.IntSet GetSortedIds()
		{
			return _list;
		}

		public bool IsLive()
		{
			return _isLive;
		}

		private void HandleResourceDeleting(object sender, EventArgs e)
		{
			// The store passes the resource being deleted as the sender.
			global::App.Processing.IPropertyNode deletedResource = (global::App.Processing.IPropertyNode)sender;
			lock (this)
			{
				int ind = IndexOfResource(deletedResource);
				int ind1 = IndexOf(deletedResource);
				// A subclass IndexOfResource that disagrees with IndexOf throws here, before
				// anything is removed.
				if (ind != ind1)
				{
					throw new global::App.Processing.ResourceException("IndexOf/QuickIndexOf mismatch");
				}
				if (ind >= 0)
				{
					RemoveResourceAt(deletedResource, ind);
				}
			}
		}

		#region IDisposable Members
		public virtual void Dispose()
		{
			// Unsubscribing works with new delegate instances because delegates with the same
			// target and method compare equal.
			SetEnabled(true);
		}
		public virtual void SetEnabled(bool disposing)
		{
			if (_isLive)
			{
				ResourceStore.GetInstance().UnsubscribePropertyChanged(new global::App.Processing.PropertyEventHandler(HandlePropertyChanged));
				ResourceStore.GetInstance().UnsubscribeDeleting(new EventHandler(HandleResourceDeleting));
				ResourceStore.GetInstance().UnsubscribeChanged(new global::App.Processing.ResourceEventHandler(OnResourceUpdated));
				ResourceStore.GetInstance().UnsubscribeUpdated(new global::App.Processing.ResourceEventHandler(OnResourceUpdated));
			}
		}
		#endregion
		public bool ContainsKey(String resourceType)
		{
			int resourceTypeID = ResourceStore.GetInstance().GetPropertyId(resourceType);
			return ContainsIndex(resourceTypeID);
		}

		/// <summary>
		/// True when any listed resource has the property; an empty list gives false.
		/// </summary>
		public virtual bool ContainsIndex(int resourceTypeID)
		{
			lock (this)
			{
				for (int i = 0; i < _list.Count; i++)
				{
					if (ResourceStore.GetInstance().GetResource(_list.GetAt(i)).ContainsIndex(resourceTypeID))
						return true;
				}
				return false;
			}
		}

		public bool ContainsName(String checkState)
		{
			return HasIndex(ResourceStore.GetInstance().GetPropertyId(checkState));
		}

		public bool HasIndex(int checkStateKey)
		{
			lock (this)
			{
				// An empty list gives false, not a vacuous true.
				if (_list.Count == 0)
				{
					return false;
				}

				//  check the base state of all resources in the list
				for (int i = 0; i < _list.Count; i++)
				{
					if(!ResourceStore.GetInstance().GetResource(_list.GetAt(i)).ContainsIndex(checkStateKey))
					{
						return false;
					}
				}
				
				return true;
			}
		}

		/// <summary>
		/// Determines if all reources in the list have the same name
		/// </summary>
		public bool HasKey(String Name)
		{
			lock (this)
			{
				if (GetCount() == 0)
				{
					return false;
				}

				//  check the name of all resources in the list
				for (int i = 0; i < GetCount(); i++)
				{
					// Names are compared case-insensitively.
					if (string.Compare(GetItem(i).GetName(), Name, true) != 0)
					{
						return false;
					}
				}

				return true;
			}
		}

		/// <summary>
		/// Given a resource and a property key, the value of the property is extracted from it
		/// </summary>
		protected internal virtual object GetPropertyValue(global::App.Processing.IPropertyNode resource, int propID)
		{
			return resource.GetValueAt(propID);
		}

		/// <summary>
		/// Given a resource index and a property name, a property is extracted from it. If the type of the property is link, the text
		/// is retrieved from the link
		/// </summary>
		public string GetTextAt(int resourceInd, string propName)
		{
			return GetTextAt(resourceInd, ResourceStore.GetInstance().GetPropertyId(propName));
		}

		/// <summary>
		/// Given a resource index and a property key, a property is extracted from it. If the type of the property is link, the text
		/// is retrieved from the link
		/// </summary>
		public virtual string GetTextAt(int resourceInd, int propID)
		{
			global::App.Processing.IPropertyNode resource = GetItem(resourceInd);

			// Link properties return the linked label instead of the stored value.
			if (ResourceStore.GetInstance().GetPropertyType(propID) == PropType.Link){
				return resource.GetLabelAt(propID);
			}

			object propVal = GetPropertyValue(resource, propID);
			if (propVal == null)
			{
				return string.Empty;
			}

			if (propVal is double)
			{
				// Doubles use the "N" format, which depends on the current culture: 1234.5 becomes
				// "1,234.50" under en-US.
				return ((double)propVal).ToString("N");
			}
			return propVal.ToString();
		}

		/// <summary>
		/// Whether the resource at the given index has a value for the property
		/// </summary>
		public bool MatchesAt(int resourceInd, String propName)
		{
			return MatchesAt(resourceInd, ResourceStore.GetInstance().GetPropertyId(propName));
		}

		/// <summary>
		/// True when the resource has any non-null value for the property.
		/// </summary>
		public bool MatchesAt(int resourceInd, int propID)
		{
			return GetPropertyValue(GetItem(resourceInd), propID) != null;
		}

		/// <summary>
		/// The current sorting that is applied to this list
		/// </summary>
		public string GetName()
		{
			if(_lastComparer == null){
				return string.Empty;
			}
			// Type, DisplayName and ID are left out and direction marks are dropped, so "Type
			// Name-" gives "Name".
			return _lastComparer.PropertyNames();
		}

		/// <summary>
		/// The current sorting that is applied to this list
		/// </summary>
		public int[] GetIndices()
		{
			if(_lastComparer == null)
			{
				return null;
			}
			return _lastComparer.PropertyIds();
		}

		/// <summary>
		/// The current sorting that is applied to this list
		/// </summary>
		public int[] GetValues()
		{
			if(_lastComparer == null)
			{
				return null;
			}
			// The comparer's own array is returned; each entry is 1 for ascending or -1 for
			// descending.
			return _lastComparer.SortDirections();
		}

		internal IComparer Comparer
		{
			get
			{
				return _lastComparer;
			}
		}

		/// <summary>
		///  Whether to sort in the specified order or the opposite order
		/// </summary>
		public bool IsReadOnly()
		{
			if(_lastComparer == null)
			{
				return false;
			}

			return _lastComparer.IsAscending();
		}

		internal bool Contains(global::App.Processing.IPropertyNode resource)
		{
			return IndexOf(resource) >= 0;
		}

		internal bool ContainsId(int key)
		{
			return IndexOfKey(key) >= 0;
		}

		private int FindPosition(global::App.Processing.IPropertyNode resource)
		{
			if (_lastComparer == null)
			{
				return _list.Count;
			}
			try
			{
				// A miss returns the complement of the insertion point: -3 means slot 2. An equal
				// entry makes the new key go in front of it.
				int index = _list.BinarySearch(resource.GetCount(), _lastComparer);
				if (index < 0)
				{
					return ~index;
				}
				return index;
			}
			catch (InvalidOperationException ex)
			{
				if (ex.InnerException != null && (ex.InnerException is DeletedResourceException))
				{
					DeletedResourceException dNfe = (DeletedResourceException)ex.InnerException;
					throw new DeletedResourceException("Found deleted resource " +
						dNfe.GetResourceId().ToString() +
						" when searching list " +
						ListName());
				}
				if (ex.InnerException != null && (ex.InnerException is InvalidResourceException))
				{
					InvalidResourceException riae = (InvalidResourceException)ex.InnerException;
					throw new InvalidResourceException(riae.GetResourceId(), " Found invalid resource "
										 + riae.GetResourceId().ToString() +
										 " when searching list " + ListName());
				}
				throw;
			}
		}

		/// <summary>
		/// Sort this list by a collection of properties
		/// </summary>
		/// <param name="sortByPropertiesWithSpaces">Properties to sort by, with spaces in between e.g. "Name Status-" to sort by ResourceName then reverse Status</param>
		public void AddKey(String sortByPropertiesWithSpaces)
		{
			SetFlag(sortByPropertiesWithSpaces, true);
		}

		/// <summary>
		/// Sort this list by a collection of properties
		/// </summary>
		/// <param name="sortByPropertiesWithSpaces">Properties to sort by, with spaces in between e.g. "Name Status-" to sort by ResourceName then reverse Status</param>
		/// <param name="ascending">Whether to sort in the specified order or the opposite order</param>
		public void SetFlag(String sortByPropertiesWithSpaces, bool ascending)
		{
			OrderBy(new PropertySortComparer(this, sortByPropertiesWithSpaces, ascending));
		}

		public void SetFlags(int[] sortByPropertyIDs, bool ascending)
		{
			// Every property gets the same direction.
			bool[] ascProp = new bool[sortByPropertyIDs.Length];
			for (int i = 0; i < sortByPropertyIDs.Length; i++)
			{
				ascProp[i] = ascending;
			}
			OrderBy(new PropertySortComparer(this, sortByPropertyIDs, ascProp));
		}

		public void SetFlagValues(int[] sortByPropertyIDs, bool[] ascendings)
		{
			if (sortByPropertyIDs.Length != ascendings.Length)
			{
				throw new ArgumentException("Property ID count does not match sort direction count");
			}
			OrderBy(new PropertySortComparer(this, sortByPropertyIDs, ascendings));
		}

		private void OrderBy(PropertySortComparer comparer)
		{
			lock (this)
			{
				ArrayList beforeSorting = new ArrayList(_list.Count);
				foreach (int index in _list)
				{
					beforeSorting.Add(ResourceStore.GetInstance().GetResource(index));
				}
				_lastComparer = comparer;
				try
				{
					_list.Sort(_lastComparer);
				}
				catch (InvalidOperationException ex)
				{
					if (ex.InnerException != null && (ex.InnerException is DeletedResourceException))
					{
						DeletedResourceException dNfe = (DeletedResourceException)ex.InnerException;
						throw new DeletedResourceException("Found deleted resource " +
							dNfe.GetResourceId().ToString() +
							" when sorting list " +
							ListName());
					}
					if (ex.InnerException != null && (ex.InnerException is InvalidResourceException))
					{
						InvalidResourceException riae = (InvalidResourceException)ex.InnerException;
						throw new InvalidResourceException(riae.GetResourceId(), " Found invalid resource "
											 + riae.GetResourceId().ToString() +
											 " when sorting list " + ListName());
					}
					throw;
				}
				beforeSorting.Clear();
			}
		}

		/// <summary>
		/// Combines two lists, removing duplicates
		/// </summary>
		/// <param name="rhs">Second list</param>
		public global::App.Processing.IPropertyCollection Union(global::App.Processing.IPropertyCollection rhs)
		{
			if(rhs == null)
			{
				return this;
			}
			// When either side is already a MergedResourceList, that object is extended and
			// returned instead of a new one. rhs must be a ResourceList, or the cast throws.
			if (this is global::App.Coloring.MergedResourceList)
			{
				((global::App.Coloring.MergedResourceList)this).AddList((ResourceList)rhs);
				return this;
			}
			if (rhs is global::App.Coloring.MergedResourceList)
			{
				((global::App.Coloring.MergedResourceList)rhs).AddList(this);
				return rhs;
			}
			return new global::App.Coloring.MergedResourceList(this, (ResourceList)rhs);
		}

		/// <summary>
		/// Puts all the resources in common into a list
		/// </summary>
		/// <param name="rhs">Second list</param>
		public global::App.Processing.IPropertyCollection Intersect(global::App.Processing.IPropertyCollection rhs)
		{
			if (rhs == null)
			{
				return this;
			}
			// As in Union, an existing ResourceListUnion on either side is extended and returned.
			if (this is global::Components.ResourceListUnion)
			{
				((global::Components.ResourceListUnion)this).AddList((ResourceList)rhs);
				return this;
			}
			if (rhs is global::Components.ResourceListUnion)
			{
				((global::Components.ResourceListUnion)rhs).AddList(this);
				return rhs;
			}
			return new global::Components.ResourceListUnion(this, (ResourceList)rhs);
		}

		/// <summary>
		/// Remove from the first list any resources in the second
		/// </summary>
		/// <param name="rhs">Second list</param>
		public global::App.Processing.IPropertyCollection Except(global::App.Processing.IPropertyCollection rhs)
		{
			if (rhs == null)
			{
				return this;
			}
			return new global::Components.ResourceListConcat(this, (ResourceList)rhs);
		}

		/// <summary>
		/// Delete all the resources in the list
		/// </summary>
		public void Flush()
		{
			// Goes from the end so that, if each Clear removes its own entry through the live
			// list, the indices still to be visited stay valid.
			for (int i = _list.Count-1; i >= 0; i--)
			{
				ResourceStore.GetInstance().GetResource(_list.GetAt(i)).Clear();
			}
		}

		internal static bool SameSort(ResourceList rhs, ResourceList lhs)
		{
			int[] rhsPropIDs = rhs.GetIndices();
			int[] lhsPropIDs = lhs.GetIndices();

			// Two unsorted lists never count as sorted the same way.
			if ((rhsPropIDs == null) || (lhsPropIDs == null))
			{
				return false;
			}
			if (rhsPropIDs.Length != lhsPropIDs.Length)
			{
				return false;
			}
			for (int i = 0; i < rhsPropIDs.Length; i++)
			{
				if (rhsPropIDs[i] != lhsPropIDs[i])
				{
					return false;
				}
				if (rhs.GetValues()[i] != lhs.GetValues()[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Provide a string representation of the list for debugging purposes
		/// </summary>
		public override string ToString()
		{
			StringBuilder buf = new StringBuilder(ListName() + ": (");
			foreach (int key in _list)
			{
				buf.Append(" ");
				buf.Append(key);
			}
			buf.Append(" )");
			return buf.ToString();
		}

		protected internal virtual string ListName()
		{
			return "ResourceList";
		}

		#region Nested type: ResourceEnumerator
		/// <summary>
		/// Resolves each key to its resource at the time it is read.
		/// </summary>
		private class ResourceEnumerator : IEnumerator
		{
			internal ResourceEnumerator(IEnumerator baseEnumerator)
			{
				_baseEnumerator = baseEnumerator;
			}

			#region IEnumerator Members

			public void Reset()
			{
				_baseEnumerator.Reset();
			}

			public object Current
			{
				get
				{
					return ResourceStore.GetInstance().GetResource((int) _baseEnumerator.Current);
				}
			}

			public bool MoveNext()
			{
				return _baseEnumerator.MoveNext();
			}

			#endregion

			private IEnumerator _baseEnumerator;
		}
		#endregion

		#region Nested type: PropertySortComparer
		protected class PropertySortComparer : IComparer
		{
			/// <summary>
			/// Reserved IDs for the three pseudo-properties. A store property with one of these IDs
			/// would be treated as the pseudo-property.
			/// </summary>
			private const int TypePropId = 2147483646;
			private const int DisplayNamePropId = 2147483645;
			private const int IdPropId = 2147483644;

			/// <summary>
			/// newAscendings must be at least as long as newPropIDs.
			/// </summary>
			public PropertySortComparer(ResourceList owner, int[] newPropIDs, bool[] newAscendings)
			{
				_owner = owner;
				_propIDs = newPropIDs;
				_propTypes = new PropType[_propIDs.Length];
				_sortDirections = new int[_propIDs.Length];
				for (int i = 0; i < _propIDs.Length; i++)
				{
					_propTypes[i] = GetType(_propIDs[i]);
					_sortDirections[i] = newAscendings[i] ? 1 : -1;
				}
			}

			public PropertySortComparer(ResourceList owner, String sortByPropertiesWithSpaces, bool ascending)
			{
				_owner = owner;
				ArrayList propNames = new ArrayList(sortByPropertiesWithSpaces.Split(' '));
				for (int i = propNames.Count-1; i >= 0; i--)
				{
					// Repeated spaces leave empty tokens; these are dropped, so "Name  Status-"
					// gives two keys.
					if(((String)propNames[i]).Trim() == string.Empty)
					{
						propNames.RemoveAt(i);
					}
				}
				_propIDs = new int[propNames.Count];
				_propTypes = new PropType[propNames.Count];
				_sortDirections = new int[propNames.Count];
				for (int i = 0; i < propNames.Count; i++)
				{
					String curProp = (String)propNames[i];
					// A trailing '-' flips the direction: "Status-" with ascending true gives -1.
					if (curProp.EndsWith("-"))
					{
						curProp = curProp.Substring(0, curProp.Length - 1);
						_sortDirections[i] = ascending ? -1 : 1;
					}
					else
					{
						_sortDirections[i] = ascending ? 1 : -1;
					}
					//These three handle the complication that not all properties are true properties
					if (curProp.Equals("Type"))
					{
						_propIDs[i] = TypePropId;
					}
					else if (curProp.Equals("DisplayName"))
					{
						_propIDs[i] = DisplayNamePropId;
					}
					else if (curProp.Equals("ID"))
					{
						_propIDs[i] = IdPropId;
					}
					else
					{
						_propIDs[i] = ResourceStore.GetInstance().GetPropertyId(curProp);
					}
					_propTypes[i] = GetType(_propIDs[i]);
				}
			}

			private PropType GetType(int propID)
			{
				switch (propID)
				{
					case TypePropId: return PropType.String;
					case DisplayNamePropId: return PropType.String;
					case IdPropId: return PropType.Int;
					default: return ResourceStore.GetInstance().GetPropertyType(propID);
				}
			}

			internal string PropertyNames()
			{
				string result = string.Empty;
				
				foreach (int propID in _propIDs)
				{
					if ((propID != TypePropId) &&
						(propID != DisplayNamePropId) &&
						(propID != IdPropId))
					{
						if (result != string.Empty)
						{
							result += " ";
						}
						result += ResourceStore.GetInstance().GetPropertyName(propID);
					}
				}
				return result;
			}

			internal int[] PropertyIds()
			{
				return (int[])_propIDs.Clone();
			}

			internal int[] SortDirections()
			{
				return _sortDirections;
			}

			internal bool IsAscending()
			{
				return _sortDirections[0] == 1;
			}

			internal bool IsIdOnly()
			{
				return (_propIDs.Length == 1) && (_propIDs[0] == IdPropId);
			}

			#region IComparer Members
			public int Compare(object rhsKey, object lhsKey)
			{
				try
				{
					if (rhsKey == lhsKey)
						return 0;

					global::App.Processing.IPropertyNode rhs = ResourceStore.GetInstance().GetResource((int) rhsKey);
					global::App.Processing.IPropertyNode lhs = ResourceStore.GetInstance().GetResource((int) lhsKey);
					return CompareResources(rhs, lhs);
				}
				catch (Exception e)
				{
					throw e;
				}
			}

			public int CompareResources(global::App.Processing.IPropertyNode rhs, global::App.Processing.IPropertyNode lhs)
			{
				// loop through each property 
				for (int i = 0; i < _propIDs.Length; i++)
				{
					int propID = _propIDs[i];
					int compareVal = 0;
					if (propID == TypePropId)
					{
						// Compares the type names with a culture-sensitive, case-sensitive
						// comparison.
						compareVal = rhs.GetName().CompareTo(lhs.GetName());
					}
					else if (propID == DisplayNamePropId)
					{
						compareVal = string.Compare(rhs.GetPath(), lhs.GetPath(), true);
					}
					else if (propID == IdPropId)
					{
						compareVal = rhs.GetCount() - lhs.GetCount();
					}
					else if (_propTypes[i] == PropType.Link)
					{
						compareVal = rhs.GetLabelAt(propID).CompareTo(lhs.GetLabelAt(propID));
					}
					else
					{
						object rhsValue = _owner.GetPropertyValue(rhs, propID);
						object lhsValue = _owner.GetPropertyValue(lhs, propID);

						// Both values null counts as equal, so the next key decides.
						if (rhsValue != null || lhsValue != null)
						{
							compareVal = CompareValues(rhsValue, lhsValue);
						}
					}

					if (compareVal != 0)
					{
						// The first key that differs decides, and its sign is set by that key's
						// direction.
						return compareVal * _sortDirections[i];
					}
				}
				return 0;
			}

			private int CompareValues(object rhsValue, object lhsValue)
			{
				// A null value sorts before any value when ascending.
				if ((rhsValue != null) && (lhsValue == null))
				{
					return 1;
				}
				if ((rhsValue == null) && (lhsValue != null))
				{
					return -1;
				}
				// Non-null values must implement IComparable and be comparable with each other.
				int compareVal = ((IComparable)rhsValue).CompareTo(lhsValue);
				if (compareVal != 0)
				{
					return compareVal;
				}
				return 0;
			}
			#endregion

			private ResourceList _owner;
			private int[] _propIDs;
			private PropType[] _propTypes;
			private int[] _sortDirections;
		}
		#endregion
	}
}
