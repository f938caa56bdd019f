/*
 * Opens a property window for an object after moving the object into a fresh empty container under
 * the level object. The object's position is read before the move and then reapplied as its
 * control coordinates. Destroy handlers on the level and on the window remove the object and the
 * window's visible bounds.
 */
using App;
using ni.animation.mesh;
using ni.animation;
using ni.game.based;
using ni.utils.str;
using ni.ui.controls;
using ni.events;
using App.Coloring;
using ni.ui.alignment;
using UnityEngine;

namespace App.Editor.Transform
{
	public abstract class ObjectPropertyWindowFactory : PropertyWindow
	{
		public static PropertyWindow Create(BaseObject baseObject, BaseObject scanRoot)
		{
			MeshAnimator wrapper;
			PropertyWindow propertyWindow;

			propertyWindow = AnimatorRegistry.createFromJson<PropertyWindow>(Str.create("objectpropertywindow"));
			propertyWindow.onObjectCreated();

			wrapper = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("generic.component.empty"));
			Vector3 position = baseObject.TransformDataComponent.GetPosition();
			wrapper.addChild(baseObject, new Vector3(0, 0, 0), false);
			baseObject.layoutPreservingPosition();

			LevelObject.getLevelObject().addChild(wrapper, new Vector3(0, 0, 0), false);
			baseObject.setCalcVars(wrapper);
			// Shifts left by half the width and up by half the height: position (3, 2) with width
			// 2 and height 1 gives control X 2 and control Y 2.5.
			baseObject.setControlX(position.x - baseObject.getWindowWidth() / 2);
			baseObject.setControlY(position.y + baseObject.getWindowHeight() / 2);
			LevelObject.getLevelObject().addDestroyHandler(delegate()
			{
				propertyWindow.destroyVisiableBounds();
				baseObject.destroy();
			}, null);

			propertyWindow.BindObject(baseObject, scanRoot);

			propertyWindow.addDestroyHandler(new HookHandler(propertyWindow.destroyVisiableBounds), null);
			propertyWindow.layout();
			return propertyWindow;
		}
	}
}
