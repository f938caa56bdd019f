/*
 * Shows editable properties for the current selection in the level editor, reusing four sub-panels
 * that are created once and kept inactive until needed. ResetProperties picks panels by selection:
 * one object gets the mesh animator, transform and object selector panels keyed by its blackboard
 * type, and several objects get only the move-to-category panel. Every shown panel is added to
 * myPropertyList, which Apply walks to call apply on each entry. Reset, and Reset to defaults with
 * one object selected, save and reload the temporary level and then wait for the next scene load.
 */
using System;
using System.Collections.Generic;

namespace LevelEditorPropertyPanels
{
	public class ObjectPropertiesWindow : global::BoundsEditing.SelectionPropertiesWindow
	{
		private global::ni.ui.controls.ButtonControl myApplyButton;
        private global::ni.ui.controls.ButtonControl myResetButton;
        private global::ni.ui.controls.ButtonControl myResetToDefaultsButton;

        ni.utils.str.Str myCurrentObjectType;
        
        private global::App.Editor.Transform.MeshAnimatorGlobalsPanel myMeshAnimatorPanel;
        private global::App.Editor.Transform.GlobalTransformPanel myTransformGlobalPropertiesPanel;
        private global::App.Editor.Transform.ObjectSelectorPanel myObjectSelectorPanel;
        private global::App.Editor.Transform.MoveToCategoryPanel myMultipleSelectedObjectsGlobalPanel;

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            // These three buttons are used without null checks, so the window's prefab must
            // contain children with exactly these names.
            myApplyButton = this.findChildByNameAndTypeDeep<global::ni.ui.controls.ButtonControl>("ApplyButton");
            myApplyButton.addListener(OnApplyPressed);

            myResetToDefaultsButton = this.findChildByNameAndTypeDeep<global::ni.ui.controls.ButtonControl>("ResetToDefaultsButton");
            myResetToDefaultsButton.addListener(OnResetToDefaultsPressed);
            
            myResetButton = this.findChildByNameAndTypeDeep<global::ni.ui.controls.ButtonControl>("ResetButton");
            myResetButton.addListener(OnResetPressed);

            // Each sub-panel is created, parented and hidden once; ResetProperties only
            // repositions and activates the ones that apply.
            myMeshAnimatorPanel = ni.game.based.BaseObject.createObject<global::App.Editor.Transform.MeshAnimatorGlobalsPanel>();
            addChild(myMeshAnimatorPanel, global::UnityEngine.Vector3.zero, false);
            myMeshAnimatorPanel.setActive(false);

            myMultipleSelectedObjectsGlobalPanel = ni.game.based.BaseObject.createObject<global::App.Editor.Transform.MoveToCategoryPanel>();
            addChild(myMultipleSelectedObjectsGlobalPanel, global::UnityEngine.Vector3.zero, false);
            myMultipleSelectedObjectsGlobalPanel.setActive(false);

            myTransformGlobalPropertiesPanel = ni.game.based.BaseObject.createObject<global::App.Editor.Transform.GlobalTransformPanel>();
            addChild(myTransformGlobalPropertiesPanel, global::UnityEngine.Vector3.zero, false);
            myTransformGlobalPropertiesPanel.setActive(false);

            myObjectSelectorPanel = ni.game.based.BaseObject.createObject<global::App.Editor.Transform.ObjectSelectorPanel>();
            addChild(myObjectSelectorPanel, global::UnityEngine.Vector3.zero, false);
            myObjectSelectorPanel.setActive(false);
        }

        public void SubscribeSceneLoaded()
        {
	        // The temp level is saved before it is reloaded, and the listener below is registered
	        // only after ReloadTempLevel returns.
	        ni.leveleditor.CheatManager.getLevelEditor().SaveTempLevel();
	        ni.leveleditor.CheatManager.getLevelEditor().ReloadTempLevel();
	        // holder is declared before registration so the handler can capture it and unregister
	        // itself, which makes the listener run for only one SceneLoadedEvent.
	        global::ni.events.IListenerHolder holder = null;
	        holder = global::App.GameContext.eventRouter.registerListener((global::ni.game.based.SceneLoadedEvent _) =>
	        {
		        holder.unlisten();
		        global::ni.leveleditor.CheatManager.getLevelEditor().OnTempLevelLoaded();
	        });
        }

        public override void ResetProperties()
		{
			// The vertical cursor starts at 4.45 and moves down by the height of the panels placed
			// at it.
			myCurrentComponentY = 4.45f;
			ClearProperties();
            myCurrentObjectType = ni.utils.str.Str.Empty;
			
			// A single selection takes the first branch and two or more take the second. With no
			// selection neither branch runs, so the window stays empty after ClearProperties.
			if (global::App.SelectionManager.GetSingleSelected() != null)
			{
                // A single selected entity is expected to carry a BlackboardComponent, and its
                // object type drives the title and which panels are shown.
                var gameComponent = global::App.SelectionManager.GetSingleSelected().getComponent<global::Spots.BlackboardComponent>(global::Spots.BlackboardComponent.index);
                myCurrentObjectType = gameComponent.GetGameObjectType();
                ShowMeshAnimatorPanel();
                ShowTransformPanel();
                ShowObjectSelectorPanel();
            }
			else if (global::App.SelectionManager.GetSelectedCount() > 1)
			{
                setTextAsIs("TitleText", "Selected: " + global::App.SelectionManager.GetSelectedCount());
                myMultipleSelectedObjectsGlobalPanel.GetPanelWidth();
                // Panels get z of -0.1 plus 0.01 per panel already listed, so the first sits at
                // -0.1 and the second at -0.09, keeping later panels layered apart.
                myMultipleSelectedObjectsGlobalPanel.transform.localPosition = new global::UnityEngine.Vector3(0f, myCurrentComponentY, -0.1f + myPropertyList.Count * 0.01f);
                myPropertyList.Add(myMultipleSelectedObjectsGlobalPanel);
                myMultipleSelectedObjectsGlobalPanel.setActive(true);
                myCurrentComponentY -= myMeshAnimatorPanel.GetPanelHeight();
            }
		}

        void ShowMeshAnimatorPanel()
		{
			global::ni.utils.str.Str type = myCurrentObjectType;

			// The title shows the object type read in ResetProperties.
			setTextAsIs("TitleText", type.String);
			
			global::Components.MeshAnimatorComponent componentMesh = global::App.SelectionManager.GetSingleSelected().getComponent<global::Components.MeshAnimatorComponent>(global::Components.MeshAnimatorComponent.index);
			if (componentMesh != null)
			{
				myMeshAnimatorPanel.OnAnimatorSelected(componentMesh);
				// Only this panel uses the running cursor, which it then lowers by its own height.
				myMeshAnimatorPanel.transform.localPosition = new global::UnityEngine.Vector3(0f, myCurrentComponentY, -0.1f + myPropertyList.Count * 0.01f);
				myPropertyList.Add(myMeshAnimatorPanel);
				myMeshAnimatorPanel.setActive(true);
				myCurrentComponentY -= myMeshAnimatorPanel.GetPanelHeight();
			}
		}

		void ShowTransformPanel()
		{	
			var componentTransform = global::App.SelectionManager.GetSingleSelected().getComponent<global::Components.EntityTransform>(global::Components.EntityTransform.index);
			if (componentTransform != null)
			{
				myTransformGlobalPropertiesPanel.BindToObjectType(myCurrentObjectType, componentTransform);
				// Unlike the mesh panel, the transform panel sits at a fixed y of 1.45 regardless
				// of the cursor.
				myTransformGlobalPropertiesPanel.transform.localPosition = new global::UnityEngine.Vector3(0f, 1.45f, -0.1f + myPropertyList.Count * 0.01f);
				myPropertyList.Add(myTransformGlobalPropertiesPanel);
				myTransformGlobalPropertiesPanel.setActive(true);
			}
			else
            {
                myPropertyList.Remove(myTransformGlobalPropertiesPanel);
                myTransformGlobalPropertiesPanel.setActive(false);
            }
		}

		void ShowObjectSelectorPanel()
		{
            // Objects of the spot type get no selector panel; every other type gets one configured
            // for that type.
            if (myCurrentObjectType != global::ni.game.logic.SystemStrings.str_spot)
            {
                myObjectSelectorPanel.SetObjectType(myCurrentObjectType);
                myObjectSelectorPanel.transform.localPosition = new global::UnityEngine.Vector3(0f, 0f, -0.1f + myPropertyList.Count * 0.01f);
                myPropertyList.Add(myObjectSelectorPanel);
                myObjectSelectorPanel.setActive(true);
            }
			else
            {
                myPropertyList.Remove(myObjectSelectorPanel);
                myObjectSelectorPanel.setActive(false);
            }
        }

        void OnApplyPressed(global::ni.ui.controls.ButtonBaseControl _)
        {
            // Panels are applied in the order they were listed, and null entries are skipped.
            for (int i = 0; i < myPropertyList.Count; i++)
            {
                var obj = myPropertyList[i];
                if (obj != null)
				{
					obj.apply();
				}
            }
        }
        void OnResetToDefaultsPressed(global::ni.ui.controls.ButtonBaseControl _)
        {
            // With one object selected, the single-object panels are called and the temp level is
            // reloaded. With several, only the category panel is called and no reload happens.
            // With none, nothing runs.
            if (global::App.SelectionManager.GetSingleSelected() != null)
            {
                if (myMeshAnimatorPanel != null)
                {
                    myMeshAnimatorPanel.GetPanelWidth();
                }
                if (myTransformGlobalPropertiesPanel != null)
                {
                    myTransformGlobalPropertiesPanel.GetPanelHeight();
                }
                if (myObjectSelectorPanel != null)
                {
                    myObjectSelectorPanel.ApplyFoldState();
                }
                SubscribeSceneLoaded();
            }
            else if (global::App.SelectionManager.GetSelectedCount() > 1)
			{
                if (myMultipleSelectedObjectsGlobalPanel != null)
                {
                    myMultipleSelectedObjectsGlobalPanel.GetPanelHeight();
                }
			}
        }
        void OnResetPressed(global::ni.ui.controls.ButtonBaseControl _)
        {
            if (myTransformGlobalPropertiesPanel != null)
            {
                myTransformGlobalPropertiesPanel.GetPanelWidth();
            }
            if (myObjectSelectorPanel != null)
            {
                myObjectSelectorPanel.GetPanelHeight();
            }
            // Unlike Reset to defaults, this reloads the temp level whatever the selection.
            SubscribeSceneLoaded();
        }
    }
}
