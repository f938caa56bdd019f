/*
 * Edits the selector scale of an object type, which is held both in a shared ObjectSelector
 * registry item and in the selected entity's BlackboardComponent. SetObjectType seeds the
 * component from the registry item and rebinds the two spin controls so that later edits update
 * both places, and apply saves the registry. The hiding ApplyFoldState resets the current type to
 * its defaults through GetPanelHeight and then saves.
 */
using ni.game.based.ui;
using ni.game.logic;
using ni.ui;
using ni.utils.str;

using App.Coloring;
using Spots;


namespace App.Editor.Transform
{
    using Entity = Core.Entity;
    public class ObjectSelectorPanel : FoldableComponent
    {
        private static readonly Str str_EditorObjectSelectorGlobalPropertiesPath = Str.create("Data/Windows/EditorObjectSelectorGlobalProperties");

        private NISpinControl myScaleXControl,
            myScaleYControl;

        private Str myCurrentObjectType;

        public override void onObjectCreated()
        {
            myComponentPanelName = "ObjectSelectorPanelGlobals";
            myPanel = GameContext.windowManager.createAsControl<UIWindowBaseObject>(myComponentPanelName);
            myPanel.loadFromFile(str_EditorObjectSelectorGlobalPropertiesPath);
            this.addChild(myPanel);
            base.onObjectCreated();

            myScaleXControl = findChildByNameAndTypeDeep<NISpinControl>("ScaleXSpin");
            myScaleYControl = findChildByNameAndTypeDeep<NISpinControl>("ScaleYSpin");
        }

        public void SetObjectType(Str i)
        {
            // The base. prefix is required because this class hides ApplyFoldState with a void
            // reset-and-save method, and an unqualified call would reset the registry item instead
            // of checking fold state. While folded, the method returns before myCurrentObjectType
            // is updated.
            if (base.ApplyFoldState())
            {
                return;
            }

            // The component and the registry item are captured by the delegates below. Spin edits
            // therefore keep targeting the entity that was selected when SetObjectType ran, even
            // if the selection changes later.
            BlackboardComponent labelComponent = this.GetSelectedComponent();

            myCurrentObjectType = i;
            ObjectSelectorRegistryItem regItem = ObjectSelector.getObjectSelectorRegistryItem(myCurrentObjectType);

            // Without a selected component, only the registry item changes.
            if (labelComponent != null)
            {
                labelComponent.SetSelectorScaleX(regItem.ScaleX);
                labelComponent.SetSelectorScaleY(regItem.ScaleY);
            }

            myScaleXControl.setValue(regItem.ScaleX, false);
            myScaleXControl.setOnValueChangeDelegate(delegate (float f) {
                regItem.ScaleX = f;

                if (labelComponent != null)
                {
                    labelComponent.SetSelectorScaleX(f);
                }
            });

            myScaleYControl.setValue(regItem.ScaleY, false);
            myScaleYControl.setOnValueChangeDelegate(delegate (float f) {
                regItem.ScaleY = f;

                if (labelComponent != null)
                {
                    labelComponent.SetSelectorScaleY(f);
                }
            });

        }

        private BlackboardComponent GetSelectedComponent()
        {
            Core.Entity priObject = SelectionManager.GetSingleSelected();
            if (priObject != null)
            {
                return priObject.GetComponentByIndex<BlackboardComponent>(BlackboardComponent.index);
            }
            return null;
        }

        public override void apply()
        {
            ObjectSelector.saveRegistry();
        }

        /// <summary>
        /// Sets the selected component's scale to 1 on both axes, resets the registry item for
        /// myCurrentObjectType to its defaults and refreshes both spins from it. The registry
        /// change is not saved here.
        /// </summary>
        public new void GetPanelHeight()
        {
            BlackboardComponent labelComponent = this.GetSelectedComponent();
            if (labelComponent != null)
            {
                labelComponent.SetSelectorScaleX(1f);
                labelComponent.SetSelectorScaleY(1f);
            }
            ObjectSelectorRegistryItem regItem = ObjectSelector.getObjectSelectorRegistryItem(myCurrentObjectType);
            regItem.setDefault();
            myScaleXControl.setValue(regItem.ScaleX, false);
            myScaleYControl.setValue(regItem.ScaleY, false);
        }

        /// <summary>
        /// Resets through GetPanelHeight and then calls saveRegistry, so the defaults persist.
        /// </summary>
        public new void ApplyFoldState()
        {
            this.GetPanelHeight();
            ObjectSelector.saveRegistry();
        }
    }
}
