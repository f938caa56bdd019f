using Animation2;
using Core;

namespace Components
{
	/**
	 * Маркер сущности, трансформ которой требует применения изменений
	 */
	public class ComponentMarker : ComponentKey
	{
		public static readonly int index = TypeRegistry.getInfo(typeof (ComponentMarker)).getIndex();
		
		public override void Reset()
		{
		}
	}
}
