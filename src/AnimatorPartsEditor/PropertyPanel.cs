/*
 * Stacks foldable components in a column: AddProperty puts each panel at the running Y, then
 * lowers Y by its height. ClearProperties resets, hides and forgets every panel.
 */
using System.Collections.Generic;
using App.Coloring;
using ni.ui;

namespace	AnimatorPartsEditor
{
	public class PropertyPanel : UIWindowBase
	{
		protected  float				myCurrentComponentY;
		protected readonly List<FoldableComponent>	myPropertyList				=new List<FoldableComponent>();

		public virtual void ResetProperties()
		{
			ClearProperties();
		}

		public virtual void ClearProperties()
		{
			foreach (FoldableComponent panel in myPropertyList)
			{
				panel.reset();
				panel.setActive(false);
			}

			myPropertyList.Clear();
		}

		public void AddProperty(FoldableComponent _panel)
		{
			// Each added panel sits 0.01 further along z than the one before, so overlapping
			// panels get distinct depths.
			_panel.transform.localPosition	= new UnityEngine.Vector3(0, myCurrentComponentY, -0.1f + myPropertyList.Count*0.01f);
			myPropertyList.Add(_panel);
			_panel.setActive(true);
			myCurrentComponentY	-= _panel.GetPanelHeight();
		}

		public virtual void SetPropertiesActive(bool _force = true)
		{
			foreach (FoldableComponent panel in myPropertyList)
			{
				panel.OnFoldChanged(_force);
			}
		}
	}
}
