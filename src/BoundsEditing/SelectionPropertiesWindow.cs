/*
 * The level editor's selection properties window, which rebuilds a vertical stack of panels each
 * time ResetProperties runs. All panels are created hidden in onObjectCreated. ResetProperties
 * clears the stack, then adds the panels that accept a single selected entity in a fixed order, or
 * the multiple selection panel when more than one entity is selected. Each added panel is placed
 * at myCurrentComponentY, which then drops by that panel's height, and its z is nudged by the
 * stack count. Dot panels follow the level editor's selected dot and need a DotsComponent on the
 * entity.
 */
using System.Collections.Generic;
using App;
using App.Coloring;
using App.Editor.Transform;
using Spots;
using ni.game.based;
using ni.game.based.text;
using ni.game.spots;
using ni.leveleditor;
using ni.ui;
using ni.ui.controls;
using Entity = Core.Entity;

namespace BoundsEditing {
    public partial class SelectionPropertiesWindow : LevelEditorToolbarWindow {
        /// <summary>
        /// Finds the checkboxes and labels in the layout and creates every panel once, hidden;
        /// later resets only show, place and hide them.
        /// </summary>
        public override void onObjectCreated() {
            base.onObjectCreated();
            myDecorCheckbox = this.findChildByNameAndTypeDeep<CheckboxControl>("DecorCheckbox");
            myDecorCheckbox.setActive(false);
            myDecorLabel = this.findChildByNameAndTypeDeep<TextObjectTMP>("DecorLabel");
            myDecorLabel.setActive(false);
            myAutoPositionCheckbox = this.findChildByNameAndTypeDeep<CheckboxControl>("AutoPositionCheckbox");
            myAutoPositionCheckbox.setActive(false);
            myAutoPositionLabel = this.findChildByNameAndTypeDeep<TextObjectTMP>("AutoPositionLabel");
            myAutoPositionLabel.setActive(false);
            myDescriptorIndicatorPanel = createObject<DescriptorIndicatorPanel>();
            addChild(myDescriptorIndicatorPanel, default);
            myDescriptorIndicatorPanel.setActive(false);
            myLayerComponentPanel = createObject<LayerComponentPanel>();
            addChild(myLayerComponentPanel, default);
            myLayerComponentPanel.setActive(false);
            myMeshAnimatorComponentPanel = createObject<MeshAnimatorComponentPanel>();
            addChild(myMeshAnimatorComponentPanel, default);
            myMeshAnimatorComponentPanel.setActive(false);
            myDotsListPanel = createObject<DotsListPanel>();
            addChild(myDotsListPanel, default);
            myDotsListPanel.setActive(false);
            myGlobalDotPanel = createObject<GlobalDotPanel>();
            addChild(myGlobalDotPanel, default);
            myGlobalDotPanel.setActive(false);
            myLocalDotPanel = createObject<LocalDotPropertiesPanel>();
            addChild(myLocalDotPanel, default);
            myLocalDotPanel.setActive(false);
            myNameComponentPanel = createObject<NameComponentPanel>();
            addChild(myNameComponentPanel, default);
            myNameComponentPanel.setActive(false);
            myTransformPropertiesPanel = createObject<TransformPropertiesPanel>();
            addChild(myTransformPropertiesPanel, default);
            myTransformPropertiesPanel.setActive(false);
            myMultipleSelectedObjectsPanel = createObject<MultipleSelectionPanel>();
            addChild(myMultipleSelectedObjectsPanel, default);
            myMultipleSelectedObjectsPanel.setActive(false);
        }

        /// <summary>
        /// Removing the checkbox listeners lets SetupTransformCheckboxes add fresh ones for the
        /// next entity without piling up handlers.
        /// </summary>
        public override void ClearProperties() {
            base.ClearProperties();
            setTextAsIs("TitleText", string.Empty);
            myDecorCheckbox.setActive(false);
            myDecorCheckbox.removeAllListeners();
            myAutoPositionCheckbox.setActive(false);
            myAutoPositionCheckbox.removeAllListeners();
            myDecorLabel.setActive(false);
            myAutoPositionLabel.setActive(false);
            myDescriptorIndicatorPanel.setActive(false);
            foreach (FoldableComponent lvIterator in myPropertyList) {
                lvIterator.setActive(false);
            }
            myPropertyList.Clear();
        }

        private DescriptorIndicatorPanel myDescriptorIndicatorPanel;
        private LayerComponentPanel myLayerComponentPanel;
        private DotsListPanel myDotsListPanel;
        private GlobalDotPanel myGlobalDotPanel;
        private LocalDotPropertiesPanel myLocalDotPanel;

        /// <summary>
        /// Starts at y 4.3, and the calls below set the stack's top-to-bottom order: transform,
        /// layer, dot panels, name, mesh animator.
        /// </summary>
        public override void ResetProperties() {
            ClearProperties();
            myCurrentComponentY = 4.3f;
            Core.Entity lvSelectedEntity = SelectionManager.GetSingleSelected();
            if (lvSelectedEntity != null) {
                SetupTransformCheckboxes();
                ShowDescriptorIndicators();
                if (myTransformPropertiesPanel.BindToEntity(lvSelectedEntity)) {
                    AddProperty(myTransformPropertiesPanel);
                }
                if (myLayerComponentPanel.RefreshLayer(lvSelectedEntity)) {
                    AddProperty(myLayerComponentPanel);
                }
                AddDotPanels();
                if (myNameComponentPanel.LoadNameAndLabels(lvSelectedEntity)) {
                    AddProperty(myNameComponentPanel);
                }
                if (myMeshAnimatorComponentPanel.CanEditEntity(lvSelectedEntity)) {
                    AddProperty(myMeshAnimatorComponentPanel);
                }
            } else if (SelectionManager.GetSelectedCount() > 1) {
                AddMultipleSelectionPanel();
            }
        }

        public void updateDescriptorIndicators() {
            myDescriptorIndicatorPanel.GetPanelWidth();
        }

        /// <summary>
        /// Places the indicators at x 0.46 on the decor checkbox's row.
        /// </summary>
        private void ShowDescriptorIndicators() {
            myDescriptorIndicatorPanel.GetPanelWidth();
            myDescriptorIndicatorPanel.transform.localPosition = new UnityEngine.Vector3(0.46f, myDecorCheckbox.transform.localPosition.y, -0.1f);
            myDescriptorIndicatorPanel.setActive(true);
        }

        public MeshAnimatorComponentPanel myMeshAnimatorComponentPanel;
        private NameComponentPanel myNameComponentPanel;
        private TransformPropertiesPanel myTransformPropertiesPanel;

        /// <summary>
        /// Placed by hand like the other dot panels. Its z is -0.1 plus 0.01 per panel already in
        /// the stack, so with two panels listed it sits at -0.08, and the next panel starts below
        /// it by its height.
        /// </summary>
        private void AddDotsListPanel() {
            Core.Entity lvSelectedEntity = SelectionManager.GetSingleSelected();
            if (lvSelectedEntity != null) {
                if (lvSelectedEntity.hasComponent(DotsComponent.index)) {
                    DotsComponent lvDotsListComponent = lvSelectedEntity.getComponent<DotsComponent>(DotsComponent.index);
                    if (lvDotsListComponent != null) {
                        // FilterDots is given a new empty list.
                        myDotsListPanel.OnDotsChanged(lvDotsListComponent.FilterDots(new List<Dot>()));
                        myDotsListPanel.transform.localPosition = new UnityEngine.Vector3(0f, myCurrentComponentY, -0.1f + (myPropertyList.Count*0.01f));
                        myPropertyList.Add(myDotsListPanel);
                        myDotsListPanel.setActive(true);
                        myCurrentComponentY -= myDotsListPanel.GetPanelHeight();
                    }
                }
            }
        }

        /// <summary>
        /// The dots list is added whenever the entity has a DotsComponent. The global and then
        /// local panels follow only if a dot is also selected.
        /// </summary>
        private void AddDotPanels() {
            AddDotsListPanel();
            Dot lvSelectedDot = CheatManager.getLevelEditor().mySelectedDot;
            if (lvSelectedDot != null && SelectionManager.GetSingleSelected().hasComponent(DotsComponent.index)) {
                myGlobalDotPanel.OnDotSelected(lvSelectedDot);
                myGlobalDotPanel.transform.localPosition = new UnityEngine.Vector3(0f, myCurrentComponentY, -0.1f + (myPropertyList.Count*0.01f));
                myPropertyList.Add(myGlobalDotPanel);
                myGlobalDotPanel.setActive(true);
                myCurrentComponentY -= myGlobalDotPanel.GetPanelHeight();
                myLocalDotPanel.ShowDot(lvSelectedDot);
                myLocalDotPanel.transform.localPosition = new UnityEngine.Vector3(0f, myCurrentComponentY, -0.1f + (myPropertyList.Count*0.01f));
                myPropertyList.Add(myLocalDotPanel);
                myLocalDotPanel.setActive(true);
                myCurrentComponentY -= myLocalDotPanel.GetPanelHeight();
            }
        }

        MultipleSelectionPanel myMultipleSelectedObjectsPanel;

        /// <summary>
        /// Rechecks the count, so a call from outside ResetProperties adds nothing for zero or one
        /// selected entity; this panel is shown with SetPanelVisible rather than setActive.
        /// </summary>
        public void AddMultipleSelectionPanel() {
            if (SelectionManager.GetSelectedCount() > 1) {
                myMultipleSelectedObjectsPanel.transform.localPosition = new UnityEngine.Vector3(0f, myCurrentComponentY, -0.1f + (myPropertyList.Count*0.01f));
                myPropertyList.Add(myMultipleSelectedObjectsPanel);
                myMultipleSelectedObjectsPanel.SetPanelVisible(true);
                myCurrentComponentY -= myMultipleSelectedObjectsPanel.GetPanelHeight();
            }
        }

        /// <summary>
        /// Forwards to the local dot panel so its spins follow the selected dot's current position.
        /// </summary>
        public void updateSelectedDotPosition() {
            myLocalDotPanel.updateSelectedDotPosition();
        }
    }
}
