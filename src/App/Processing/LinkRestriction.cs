/*
 * Holds a rule that limits how many links of one type a resource of a given type may have, and
 * optionally which type the linked resources must be. A rule is built from plain values or loaded
 * from a stored resource, written back as a new resource by Save, and checked against a node by
 * IsSatisfiedBy. Two rules are equal when their source type and link type match; target type and
 * counts are ignored.
 */
using System.Collections;
using ni.db.resources;

namespace App.Processing
{
	class LinkRestriction
	{
		private string _fromResourceType;
		private string _toResourceType;

		private int _linkType;

		private int _minCount;
		private int _maxCount;

		public LinkRestriction(string fromResourceType, string toResourceType, int linkType, int minCount, int maxCount)
		{
			_fromResourceType = fromResourceType;
			_toResourceType = toResourceType;
			_linkType = linkType;
			_minCount = minCount;
			_maxCount = maxCount;
		}

		public LinkRestriction(IPropertyNode resource)
		{
			// Loading throws unless the node is a stored LinkRestriction resource.
			if (resource.GetName() != ResourceTypeName())
			{
				throw new ResourceException("Attempt to load link restriction from an inappropriate resource");
			}
			_fromResourceType = resource.GetTextAt(LinkRestrictionProps.FromResourceTypeId());
			_toResourceType = resource.GetTextAt(LinkRestrictionProps.ToResourceTypeId());
			_linkType = resource.GetIntAt(LinkRestrictionProps.LinkTypeId());
			_minCount = resource.GetIntAt(LinkRestrictionProps.MinCountId());
			_maxCount = resource.GetIntAt(LinkRestrictionProps.MaxCountId());
		}

		public void Save()
		{
			IPropertyNode resource = global::WorkNodes.ResourceStore.GetInstance().CreateResource(ResourceTypeName());
			try
			{
				resource.SetValueAt(LinkRestrictionProps.FromResourceTypeId(), _fromResourceType);
				// A null target type is left unset, so links may point to any type.
				if (_toResourceType != null)
				{
					resource.SetValueAt(LinkRestrictionProps.ToResourceTypeId(), _toResourceType);
				}
				resource.SetValueAt(LinkRestrictionProps.LinkTypeId(), _linkType);
				resource.SetValueAt(LinkRestrictionProps.MinCountId(), _minCount);
				resource.SetValueAt(LinkRestrictionProps.MaxCountId(), _maxCount);
			}
			finally
			{
				// Commit runs even when a setter throws.
				resource.Commit();
			}
		}

		public override int GetHashCode()
		{
			// Uses the same two fields as Equals, so rules that are equal also hash alike.
			return _fromResourceType.GetHashCode() + _linkType; 
		}

		public override bool Equals(object obj)
		{
			if (!(obj is LinkRestriction))
			{
				return false;
			}
			LinkRestriction other = (LinkRestriction) obj;
			return ((_fromResourceType == other._fromResourceType) &&
				(_linkType == other._linkType));
		}

		public bool IsSatisfiedBy(IPropertyNode resource)
		{
			if (resource.GetName() != _fromResourceType)
			{		//we only constrain resources of same type
				return true;
			}
			// For example, with min 1 and max 3, a resource with 0 or 4 such links fails.
			IPropertyCollection links = resource.SelectSet(null, _linkType);
			if (links.GetCount() < _minCount)
			{
				return false;
			}
			// A negative maximum means no upper limit.
			if ((_maxCount >= 0) && (links.GetCount() > _maxCount))
			{
				return false;
			}
			if (_toResourceType != null)
			{
				// Every linked node must have the target type, and a single mismatch fails the
				// rule.
				foreach (IPropertyNode link in (IEnumerable)links)
				{
					if (link.GetName() != _toResourceType)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the resource type name of resources representing this object
		/// </summary>
		public static string ResourceTypeName()
		{
			return "LinkRestriction";
		}

		public string FromResourceType()
		{
			return _fromResourceType;
		}

		public int LinkType()
		{
			return _linkType;
		}

	}
}
