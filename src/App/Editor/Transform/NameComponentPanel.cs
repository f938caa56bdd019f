/*
 * Builds the editor panel for an entity's name, localized name and labels, all held in its
 * BlackboardComponent. onObjectCreated loads the panel layout and wires the three edit boxes so
 * that each edit is trimmed, written to whichever entity is singly selected at that moment, and
 * then marks the level dirty. LoadNameAndLabels works in the other direction and fills the boxes
 * from a given entity. Each write and each read checks for a BlackboardComponent first.
 */
using ni.game.based.ui;
using ni.ui;
using ni.utils.str;

using App.Coloring;
using Spots;
using Core;


namespace App.Editor.Transform
{
    using Entity = Core.Entity;
    public class NameComponentPanel : FoldableComponent
    {
        private NIEditBox myNameInputField;
        private NIEditBox myNameLocaleInputField;
        private NIEditBox myLabelsInputField;

        private static readonly Str strEditorNameComponentPanelPath = Str.create("Data/Windows/EditorNameComponentPanel");

        public override void onObjectCreated()
        {
            myComponentPanelName = "NameComponent";
            // The panel is created, loaded from its layout file and attached before
            // base.onObjectCreated runs.
            myPanel = GameContext.windowManager.createAsControl<UIWindowBaseObject>(myComponentPanelName);
            myPanel.loadFromFile(strEditorNameComponentPanelPath);
            this.addChild(myPanel);
            base.onObjectCreated();

            // The edit boxes are looked up by name inside the loaded layout, so these lookups must
            // come after loadFromFile and addChild.
            myNameInputField = this.findChildByNameAndTypeDeep<NIEditBox>("NameInputField");
            myNameInputField.setOnValueChangeDelegate(delegate(string s) {
                // The selection is read when the edit happens, not when the panel was loaded, so
                // the edit goes to the current single selection. With no single selection or no
                // BlackboardComponent the write is skipped, but the level is still marked dirty.
                Core.Entity priObject = SelectionManager.GetSingleSelected();

                if (priObject != null)
                {
                    BlackboardComponent nameComponent = priObject.GetComponentByIndex<BlackboardComponent>(BlackboardComponent.index);
                    if (nameComponent != null)
                    {
                        nameComponent.SetNameComponentData(Str.create(s.Trim()));
                     }
                }

                // Only name edits refresh the main window's descriptor indicators. Locale and
                // label edits below only mark the level dirty.
                LevelEditorController.levelEditorMainWindow.updateDescriptorIndicators();
                ni.leveleditor.CheatManager.getLevelEditor().MarkDirty(true);
            });

            myNameLocaleInputField = this.findChildByNameAndTypeDeep<NIEditBox>("NameLocaleInputField");
            myNameLocaleInputField.setOnValueChangeDelegate(delegate(string s) {
                Core.Entity priObject = SelectionManager.GetSingleSelected();

                if (priObject != null)
                {
                    BlackboardComponent nameComponent = priObject.GetComponentByIndex<BlackboardComponent>(BlackboardComponent.index);
                    if (nameComponent != null)
                    {
                        nameComponent.SetNameLocale(Str.create(s.Trim()));
                     }
                }

                ni.leveleditor.CheatManager.getLevelEditor().MarkDirty(true);
            });

            myLabelsInputField = this.findChildByNameAndTypeDeep<NIEditBox>("LabelsInputField");
            myLabelsInputField.setOnValueChangeDelegate(delegate (string s) {
                Core.Entity priObject = SelectionManager.GetSingleSelected();

                if (priObject != null)
                {
                    BlackboardComponent nameComponent = priObject.GetComponentByIndex<BlackboardComponent>(BlackboardComponent.index);
                    if (nameComponent != null)
                    {
                        // Labels go in as one trimmed plain string, while GetLabels hands back a
                        // list. LoadNameAndLabels joins that list with ';' to fill this box.
                        nameComponent.SetLabels(s.Trim());
                    }
                }

                ni.leveleditor.CheatManager.getLevelEditor().MarkDirty(true);
            });
        }

        /// <summary>
        /// Fills the three boxes from entity i, which must be non-null because it is dereferenced
        /// directly. Returns true without touching the boxes when ApplyFoldState reports true.
        /// Otherwise it returns true if i has a BlackboardComponent, or clears every box and
        /// returns false.
        /// </summary>
        public bool LoadNameAndLabels(Core.Entity i)
        {
            bool k = false;

            if (this.ApplyFoldState())
            {
                return true;
            }

            BlackboardComponent l = i.GetComponentByIndex<BlackboardComponent>(BlackboardComponent.index);
            if (l != null)
            {
                myNameInputField.setValue(l.GetName().String);
                myNameLocaleInputField.setValue(l.GetNameLocale().String);
                k = true;
            }
            else
            {
                myNameInputField.setValue(string.Empty);
                myNameLocaleInputField.setValue(string.Empty);
            }

            BlackboardComponent m = i.GetComponentByIndex<BlackboardComponent>(BlackboardComponent.index);
            if (m != null)
            {
                System.Collections.Generic.IReadOnlyList<Str> labels = m.GetLabels();

                // Labels are joined with ';' and no trailing separator. For example, labels a, b
                // and c give "a;b;c", and a single label gives just "a". An empty list clears the
                // box.
                if (labels.Count > 0)
                {
                    System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                    for (int j = 0; j < labels.Count; j++)
                    {
                        stringBuilder.Append(labels[j]);
                        if (j < labels.Count - 1)
                        {
                            stringBuilder.Append(";");
                        }
                    }
                    myLabelsInputField.setValue(stringBuilder.ToString());
                }
                else
                {
                    myLabelsInputField.setValue(string.Empty);
                }
                k = true;
            }
            else
            {
                myLabelsInputField.setValue(string.Empty);
            }

            return k;
        }
    }
}
