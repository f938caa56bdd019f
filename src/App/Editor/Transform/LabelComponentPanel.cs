/*
 * Foldable editor panel with two spin controls that edit the X and Y selector scale of the
 * selected entity's BlackboardComponent. onObjectCreated builds the panel and wires each spin to
 * write its value into that component. RefreshScales loads the component's values back into the
 * spins.
 */
using App.Coloring;
using ni.game.based.ui;
using ni.ui;
using ni.utils.str;

namespace App.Editor.Transform
{
    public class LabelComponentPanel : FoldableComponent
    {
        private static readonly Str strEditorLabelComponentPanelPath =
            Str.create("Data/Windows/EditorLabelComponentPanel");

        private NISpinControl mySelectorScaleXSpinControl;

        private NISpinControl mySelectorScaleYSpinControl;

        public override void onObjectCreated()
        {
            myComponentPanelName = "LabelComponent";
            myPanel = global::App.GameContext.windowManager.createAsControl<UIWindowBaseObject>(myComponentPanelName);
            myPanel.loadFromFile(strEditorLabelComponentPanelPath);
            // The layout is attached before base.onObjectCreated runs and before the deep child
            // lookups below.
            addChild(myPanel, default(UnityEngine.Vector3), false);
            base.onObjectCreated();
            mySelectorScaleXSpinControl = findChildByNameAndTypeDeep<NISpinControl>("ScaleXSpin");
            mySelectorScaleXSpinControl.setOnValueChangeDelegate(delegate(float value)
            {
                // Each change rereads the single selected entity; if it has no
                // BlackboardComponent, the value is dropped.
                global::Spots.BlackboardComponent obj = global::App.SelectionManager.GetSingleSelected().getComponent<global::Spots.BlackboardComponent>(global::Spots.BlackboardComponent.index);
                if (obj != null)
                {
                    obj.SetSelectorScaleX(value);
                }
            });
            mySelectorScaleYSpinControl = findChildByNameAndTypeDeep<NISpinControl>("ScaleYSpin");
            mySelectorScaleYSpinControl.setOnValueChangeDelegate(delegate(float value)
            {
                global::Spots.BlackboardComponent obj = global::App.SelectionManager.GetSingleSelected().getComponent<global::Spots.BlackboardComponent>(global::Spots.BlackboardComponent.index);
                if (obj != null)
                {
                    obj.SetSelectorScaleY(value);
                }
            });
        }

        /// <summary>
        /// Returns true, without touching the spins, when ApplyFoldState returns true. Otherwise it
        /// returns true if the entity has a BlackboardComponent and false if it lacks one.
        /// </summary>
        public bool RefreshScales(global::Core.Entity entity)
        {
            if (ApplyFoldState())
            {
                return true;
            }

            global::Spots.BlackboardComponent blackboard = entity.getComponent<global::Spots.BlackboardComponent>(global::Spots.BlackboardComponent.index);
            if (blackboard != null)
            {
                mySelectorScaleXSpinControl.setValue(blackboard.GetSelectorScaleX(), false);
                mySelectorScaleYSpinControl.setValue(blackboard.GetSelectorScaleY(), false);
                // The scale-changed delegate, if one is assigned, is raised after both spin values
                // are set.
                if (blackboard.onSelectorScaleChangedDelegate != null)
                {
                    blackboard.onSelectorScaleChangedDelegate();
                }

                return true;
            }

            return false;
        }
    }
}
