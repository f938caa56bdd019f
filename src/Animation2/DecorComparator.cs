/*
 * Orders entities by the decor index in their EntityTransform, ascending, so a sort puts lower
 * indices first; equal indices compare as 0.
 */
using System.Collections.Generic;
using Components;
using Core;

namespace Animation2
{
	 /**
	 * Компарватор декоративных объектов по их порядку отображения
	 */
	public class DecorComparator : IComparer<Entity>
	{
		public int Compare(Entity x, Entity y)
		{
			EntityTransform tdx = x.getComponent<EntityTransform>(EntityTransform.index);
			EntityTransform tdy = y.getComponent<EntityTransform>(EntityTransform.index);
			// An unassigned decor index is -1, so such entities sort before any assigned one.
			if (tdx.GetDecorIndex() > tdy.GetDecorIndex())
			{
				return 1;
			}
			else if (tdx.GetDecorIndex() == tdy.GetDecorIndex())
			{
				return 0;
			}
			return -1;
		}
	}
}
