namespace App.Processing
{
	/// <summary>
	/// Ids, in the resource store, of the properties that a LinkRestriction resource keeps: the
	/// source and target resource types, the link type and the least and most links allowed.
	/// </summary>
	internal static class LinkRestrictionProps
	{
		public static int FromResourceTypeId()
		{
			return global::WorkNodes.ResourceStore.GetInstance().GetPropertyId("FromResourceType");
		}

		public static int ToResourceTypeId()
		{
			return global::WorkNodes.ResourceStore.GetInstance().GetPropertyId("ToResourceType");
		}

		public static int LinkTypeId()
		{
			return global::WorkNodes.ResourceStore.GetInstance().GetPropertyId("LinkType");
		}

		public static int MinCountId()
		{
			return global::WorkNodes.ResourceStore.GetInstance().GetPropertyId("MinCount");
		}

		public static int MaxCountId()
		{
			return global::WorkNodes.ResourceStore.GetInstance().GetPropertyId("MaxCount");
		}
	}
}
