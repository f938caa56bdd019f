/*
 * Creates a ScrollMeshControl and sets its name, button name and size before calling
 * onObjectCreated.
 */
namespace ni.ui.controls.scroll
{
	using BaseObject = ni.game.based.BaseObject;

	public abstract class ScrollMeshControlClass : ScrollMeshControl
	{
		public static ScrollMeshControl build(string objectName, float width = 0.0f, float height = 0.0f, string buttonName = null)
		{
			ScrollMeshControl control = BaseObject.startObjectCreation<ScrollMeshControl>();
			construct(control, objectName, width, height, buttonName);
			return control;
		}

		public static void construct(ScrollMeshControl control, string objectName, float width = 0.0f, float height = 0.0f, string buttonName = null)
		{
			control.name = objectName;
			// Set before onObjectCreated; the default null name means no binder is created.
			control.setButtonName(buttonName);
			control.setWindowWidth(width);
			control.setWindowHeight(height);
			control.onObjectCreated();
		}
	}
}
