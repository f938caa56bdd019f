using ni.game.based;

namespace ni.game.tutorial
{
	/// <summary>
	/// Builds a tooltip tutorial box with no parent and runs onObjectCreated by hand; its content
	/// is made later, by setup.
	/// </summary>
	public abstract class BaseTutorialWindowOldClass : BaseTutorialWindowOld
	{
		public static BaseTutorialWindowOld build()
		{
			BaseTutorialWindowOld baseObject = BaseObject.startObjectCreation<BaseTutorialWindowOld>(null);
			construct(baseObject);
			return baseObject;
		}

		public static void construct(BaseTutorialWindowOld baseObject)
		{
			baseObject.onObjectCreated();
		}
	}
}
