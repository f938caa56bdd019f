/*
 * Sets up the decor and auto-position checkboxes and the title for the one selected entity, and
 * forwards position refreshes to the transform panel.
 */
using App;
using Components;
using Spots;
using ni.game.based.text;
using ni.ui.controls;
using Entity = Core.Entity;

namespace BoundsEditing {
    public partial class SelectionPropertiesWindow {
        private CheckboxControl myDecorCheckbox;
        private CheckboxControl myAutoPositionCheckbox;
        private TextObjectTMP myDecorLabel;
        private TextObjectTMP myAutoPositionLabel;

        /// <summary>
        /// Expects a single selected entity with EntityTransform and BlackboardComponent, since all
        /// three are used without null checks. The listeners capture that entity, and
        /// ClearProperties removes them, so repeated resets do not stack handlers.
        /// </summary>
        private void SetupTransformCheckboxes() {
            Core.Entity lvSelectedEntity = SelectionManager.GetSingleSelected();
            EntityTransform lvTranformDataComponent = lvSelectedEntity.getComponent<EntityTransform>(EntityTransform.index);
            BlackboardComponent lvDescriptorComponent = lvSelectedEntity.getComponent<BlackboardComponent>(BlackboardComponent.index);
            setTextAsIs("TitleText", lvDescriptorComponent.GetGameObjectType().String);
            myDecorCheckbox.setActive(true);
            myDecorLabel.setActive(true);
            myAutoPositionCheckbox.setActive(true);
            myAutoPositionLabel.setActive(true);
            myDecorCheckbox.setChecked(lvTranformDataComponent.IsDecor());
            myAutoPositionCheckbox.setChecked(lvTranformDataComponent.IsAutoPosition());
            myDecorCheckbox.addListener(_ => {
                lvTranformDataComponent.SetDecor(myDecorCheckbox.isChecked());
                EntityHelpers.SetBoundsVisibility(lvSelectedEntity, myDecorCheckbox.isChecked());
                // After the decor flag and bounds visibility change, fires a layer change event
                // carrying the entity's current layer.
                GameContext.eventRouter.fireEvent(new Core.LayerChangedEvent(null, -1, lvTranformDataComponent.GetLayer()));
            });
            myAutoPositionCheckbox.addListener(_ => {
                lvTranformDataComponent.SetAutoPosition(myAutoPositionCheckbox.isChecked());
            });
        }

        /// <summary>
        /// Does nothing until the transform panel exists.
        /// </summary>
        public void updateTransformProperty() {
            if (myTransformPropertiesPanel != null) {
                myTransformPropertiesPanel.updatePosition();
            }
        }
    }
}
