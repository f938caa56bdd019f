/*
 * Creates a scroll mesh, and names and sizes it before onObjectCreated runs; width and height
 * default to 0.
 */
using Collections;
using ni.game.based;
using UnityEngine;

namespace ni.ui.controls.scroll
{
	public abstract class NIScrollMeshClass : NIScrollMesh
	{
		public static NIScrollMesh build(string objectName, float width = 0, float height = 0)
		{
			NIScrollMesh result = BaseObject.startObjectCreation<NIScrollMesh>();
			construct(result, objectName, width, height);

			return result;
		}

		public static void construct(NIScrollMesh control, string objectName, float width = 0, float height = 0)
		{
			control.name = objectName;
			control.setWindowWidth(width);
			control.setWindowHeight(height);
			control.onObjectCreated();
		}
	}
}
