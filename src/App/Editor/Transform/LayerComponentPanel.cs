/*
 * Foldable editor panel whose spin control moves the selected entity to another layer.
 * RefreshLayer shows the entity's current layer, read from its EntityTransform.
 */
using App.Coloring;
using ni.game.based.ui;
using ni.ui;
using ni.utils.str;

namespace App.Editor.Transform
{
    using Entity = Core.Entity;
    public class LayerComponentPanel : FoldableComponent
    {
        private static readonly Str strEditorLayerComponentPanelPath =
            Str.create("Data/Windows/EditorLayerComponentPanel");

        private NISpinControl myLayerSpinControl;

        public override void onObjectCreated()
        {
            myComponentPanelName = "LayerComponent";
            myPanel = global::App.GameContext.windowManager.createAsControl<UIWindowBaseObject>(myComponentPanelName);
            myPanel.loadFromFile(strEditorLayerComponentPanelPath);
            addChild(myPanel, default(UnityEngine.Vector3), false);
            base.onObjectCreated();
            myLayerSpinControl = findChildByNameAndTypeDeep<NISpinControl>("LayerSpinControl");
            // The range tops out at LayersNumber() - 1, so if LayersNumber() returns 8 the spin
            // goes from 0 to 7.
            myLayerSpinControl.setMaxValue(global::App.ConfigConstants.LayersNumber() - 1);
            myLayerSpinControl.setOnValueChangeDelegate(delegate(float value)
            {
                // The float value is truncated to an int. That layer becomes the current layer and
                // the entity is moved to it. The entity then takes the new layer's frozen and
                // visible states so it matches that layer's other entities.
                int layer = (int)value;
                global::Core.Entity selected = global::App.SelectionManager.GetSingleSelected();
                global::App.LayerManager.SetCurrentLayer(layer);
                (ni.game.based.LevelObject.getLevelObject() as ni.game.based.EELevelObject).changeEntityLayer(layer, selected);
                global::App.LayerManager.SetEntityFrozen(selected, global::App.LayerManager.IsLayerFrozen(layer));
                global::App.LayerManager.SetEntityVisible(selected, global::App.LayerManager.IsLayerVisible(layer));
            });
        }

        /// <summary>
        /// Returns true if ApplyFoldState returns true, or if the entity has an EntityTransform,
        /// whose layer is then shown in the spin; returns false otherwise.
        /// </summary>
        public bool RefreshLayer(global::Core.Entity entity)
        {
            if (ApplyFoldState())
            {
                return true;
            }

            global::Components.EntityTransform transform = entity.getComponent<global::Components.EntityTransform>(global::Components.EntityTransform.index);
            if (transform != null)
            {
                myLayerSpinControl.setValue(transform.GetLayer(), false);
                return true;
            }

            return false;
        }
    }
}
