/*
 * Lists a dot collection in a dropdown and keeps it in step with the level editor's dot selection.
 * Index 0 is a "select dot" placeholder, so dot i sits at item i+1. Choosing an item selects that
 * dot, or the selected entity itself for the placeholder; an outside DotSelectedEvent moves the
 * dropdown to match.
 */
using ni.utils.str;
using ni.ui;
using ni.game.based.ui;
using System.Collections.Generic;
using ni.game.spots;
using ni.leveleditor;

namespace	App.Coloring
{
    using Entity = Core.Entity;
    public class DotsListPanel : FoldableComponent
    {
        static readonly Str	strEditorDotsListPanel			= Str.create("Data/Windows/EditorDotsListPanel");
        static readonly Str	str_SelectDot					= Str.create("<< Select dot >>");
		private NIDropDownList				myDropdownList;
		private List<ni.game.spots.Dot>		myDots;
        //-----------------------------------------------------------------------------------------
        public override void onObjectCreated()
        {
			myComponentPanelName											= "DotsComponent";
			myPanel															= global::App.GameContext.windowManager.createAsControl<UIWindowBaseObject>("DotsListPanel");
			myPanel.loadFromFile(strEditorDotsListPanel);
			addChild(myPanel);
			// The base setup runs after the component name and panel are set.
			base.onObjectCreated();

			myDropdownList													= findChildByNameAndTypeDeep<NIDropDownList>("DotsList");
			myDropdownList.setOnSelectItemDelegate(onDotSelected);

			listenEvents<DotSelectedEvent>(onDotSelectedEvent);
        }
		//-----------------------------------------------------------------------------------------
		public void OnDotsChanged(List<ni.game.spots.Dot> dots)
		{
			// When ApplyFoldState returns true the list is left unchanged and the new dots are not
			// stored.
			if (ApplyFoldState())
				return;

			myDots															= dots;
			System.Collections.Generic.List<Str>							strLit			= new System.Collections.Generic.List<Str>();
			strLit.Add(str_SelectDot);
			for (int i=0, n=dots.Count; i<n; ++i)
            {
				// Dots hidden in the editor get a " (hidden)" suffix; a null myData gives an empty
				// name.
				strLit.Add(Str.create(dots[i].myData?.ToString()+(dots[i].myIsVisibleInEditor ? string.Empty : " (hidden)")));
            }

			myDropdownList.initialize(strLit);

			ni.game.spots.Dot												selectedDot		= CheatManager.getLevelEditor().mySelectedDot;
			if (selectedDot!=null)
            {
				int															selectedIndex	= myDots.IndexOf(selectedDot);
				// If the level editor's dot is not in this list, the dropdown keeps its current
				// item.
				if (selectedIndex!=-1)
				{
					myDropdownList.setSelectedItemIndex(selectedIndex+1);
				}
            } else
			{
				myDropdownList.setSelectedItemIndex(0);
			}
		}
		//-----------------------------------------------------------------------------------------
		void onDotSelected()
		{
			global::Core.Entity						editorPanel						= global::App.SelectionManager.GetSingleSelected();
			if (editorPanel!=null)
			{
				int selectedDot						= myDropdownList.getSelectedItemIndex();
				// Item 0 is the placeholder, so it selects the entity; item k picks dot k-1.
				if (selectedDot>0)
				{
					ni.game.spots.Dot		dot				= myDots[selectedDot-1];
					CheatManager.getLevelEditor().selectDot(dot);
				}
				else
                {
					CheatManager.getLevelEditor().selectObject(editorPanel);	
				}	
			}
		}
		//-----------------------------------------------------------------------------------------
		void onDotSelectedEvent(DotSelectedEvent _event)
		{
			if (myDots!=null)
			{
				// Dots not in this list are ignored, and nothing happens before OnDotsChanged has
				// run.
				int idxDot = myDots.IndexOf(_event.dot);
				if (idxDot != -1)
				{
					myDropdownList.setSelectedItemIndex(idxDot + 1);
				}
			}
		}
    }
}
