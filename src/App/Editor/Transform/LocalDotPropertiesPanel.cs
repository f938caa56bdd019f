/*
 * Edits the level editor's currently selected dot from a foldable panel loaded from a window
 * layout file. The panel has three position spins, an angle spin, a free-text data field and a
 * drop-down of known dot types. The owning window calls ShowDot to fill the controls and
 * updateSelectedDotPosition to refresh only the spins. Every edit handler rereads mySelectedDot
 * when it fires, so edits follow the editor's current selection rather than the dot given to
 * ShowDot. Position and angle edits re-add the dot and reattach it to the single selected entity.
 * Data edits rebuild that entity's child spots and then remove the dot.
 */
using App;
using App.Coloring;
using Core;
using Spots;
using ni.game.based;
using ni.game.based.ui;
using ni.game.logic;
using ni.game.spots;
using ni.leveleditor;
using ni.ui;
using ni.utils.str;
using UnityEngine;

namespace App.Editor.Transform {
    public class LocalDotPropertiesPanel : FoldableComponent {
        private NIEditBox myDotInputField;
        private NIDropDownList myDotsDataList;
        private NISpinControl mySpinX;
        private NISpinControl mySpinY;
        private NISpinControl mySpinZ;
        private NISpinControl myAngleSpin;

        private static readonly Str strEditorLocalDotsPropertiesPath = Str.create("Data/Windows/EditorLocalDotsProperties");

        /// <summary>
        /// Loads the layout first, because every findChildByNameAndTypeDeep lookup below searches
        /// the children the loaded window supplies.
        /// </summary>
        public override void onObjectCreated() {
            myPanel = GameContext.windowManager.createAsControl<UIWindowBaseObject>("EditorLocalDotsProperties");
            myPanel.loadFromFile(strEditorLocalDotsPropertiesPath);
            addChild(myPanel, default);

            #region Spins
            mySpinX = this.findChildByNameAndTypeDeep<NISpinControl>("PositionXSpin");
            // Rewrites one axis of the selected dot, then calls AddDot and then AttachDotToEntity
            // with the single selected entity; the Y and Z handlers follow the same steps, and
            // nothing happens while no dot is selected.
            mySpinX.setOnValueChangeDelegate(i => {
                Dot lvDot = CheatManager.getLevelEditor().mySelectedDot;
                if (lvDot != null) {
                    lvDot.myPosition = PositionUtils.WithX(lvDot.myPosition, i);
                    LevelEditorController lvEditor = CheatManager.getLevelEditor();
                    lvEditor.AddDot(lvDot);
                    lvEditor.AttachDotToEntity(SelectionManager.GetSingleSelected(), lvDot);
                }
            });
            mySpinY = this.findChildByNameAndTypeDeep<NISpinControl>("PositionYSpin");
            mySpinY.setOnValueChangeDelegate(i => {
                Dot lvDot = CheatManager.getLevelEditor().mySelectedDot;
                if (lvDot != null) {
                    lvDot.myPosition = PositionUtils.WithY(lvDot.myPosition, i);
                    LevelEditorController lvEditor = CheatManager.getLevelEditor();
                    lvEditor.AddDot(lvDot);
                    lvEditor.AttachDotToEntity(SelectionManager.GetSingleSelected(), lvDot);
                }
            });
            mySpinZ = this.findChildByNameAndTypeDeep<NISpinControl>("PositionZSpin");
            mySpinZ.setOnValueChangeDelegate(i => {
                Dot lvDot = CheatManager.getLevelEditor().mySelectedDot;
                if (lvDot != null) {
                    lvDot.myPosition = PositionUtils.SetZ(lvDot.myPosition, i);
                    LevelEditorController lvEditor = CheatManager.getLevelEditor();
                    lvEditor.AddDot(lvDot);
                    lvEditor.AttachDotToEntity(SelectionManager.GetSingleSelected(), lvDot);
                }
            });
            myAngleSpin = this.findChildByNameAndTypeDeep<NISpinControl>("AngSpin");
            myAngleSpin.setOnValueChangeDelegate(i => {
                Dot lvDot = CheatManager.getLevelEditor().mySelectedDot;
                if (lvDot != null) {
                    // The spin value is truncated to an integer, so 45.7 is stored as 45.
                    lvDot.myAngle = (int)i;
                    LevelEditorController lvEditor = CheatManager.getLevelEditor();
                    lvEditor.AddDot(lvDot);
                    lvEditor.AttachDotToEntity(SelectionManager.GetSingleSelected(), lvDot);
                }
            });
            #endregion

            #region InputField
            myDotInputField = this.findChildByNameAndTypeDeep<NIEditBox>("DotInputField");
            // Stores the typed text as is, without checking it against the known dot types, and
            // rebuilds the entity's child spots from it before the dot is removed from the editor.
            myDotInputField.setOnValueChangeDelegate(i => {
                Dot lvDot = CheatManager.getLevelEditor().mySelectedDot;
                if (lvDot != null) {
                    lvDot.myData = Str.create(i);
                    EntityHelpers.RebuildChildSpots(SelectionManager.GetSingleSelected(), CheatManager.getLevelEditor());
                    CheatManager.getLevelEditor().RemoveDot(lvDot);
                }
            });
            #endregion

            #region DotsList
            myDotsDataList = this.findChildByNameAndTypeDeep<NIDropDownList>("DotsDataList");
            myDotsDataList.setButtonWidth(2.2f);
            myDotsDataList.setOnSelectItemDelegate(OnDotTypeSelected);
            #endregion
        }

        /// <summary>
        /// Expects a non-null dot, since its fields are read without a check. The type list is
        /// reinitialised on every call, and a dot with no data shows a fixed prompt entry in the
        /// list and an empty text field.
        /// </summary>
        public void ShowDot(Dot i) {
            myDotsDataList.initialize(DotsComponent.GetDotTypes());
            myDotsDataList.setSelectedItem(Str.isNullOrEmpty(i.myData) ? Str.create("Выберите тип дота") : i.myData);

            myDotInputField.setValue(Str.isNullOrEmpty(i.myData) ? string.Empty : i.myData.String, false);
            mySpinX.setValue(i.myPosition.x, false);
            mySpinY.setValue(i.myPosition.y, false);
            mySpinZ.setValue(i.myPosition.z, false);
            myAngleSpin.setValue(i.myAngle, true);
        }

        /// <summary>
        /// Refreshes only the spins from the editor's selected dot, leaving the list and text field
        /// as they are; does nothing when no dot is selected.
        /// </summary>
        public void updateSelectedDotPosition() {
            Dot lvDot = CheatManager.getLevelEditor().mySelectedDot;
            if (lvDot != null) {
                mySpinX.setValue(lvDot.myPosition.x, false);
                mySpinY.setValue(lvDot.myPosition.y, false);
                mySpinZ.setValue(lvDot.myPosition.z, false);
                myAngleSpin.setValue(lvDot.myAngle, true);
            }
        }

        /// <summary>
        /// If the text field holds a value that is not a known dot type, picking from the list
        /// would overwrite that custom data, so the change waits for a confirmation window. An
        /// empty field or a known type is applied at once: a field holding a type from GetDotTypes
        /// is replaced silently, but a hand-typed value outside that list brings up the prompt.
        /// </summary>
        private void OnDotTypeSelected() {
            if (!string.IsNullOrEmpty(myDotInputField.getValue()) && !DotsComponent.GetDotTypes().Contains(Str.create(myDotInputField.getValue()))) {
                DotTypeConfirmation lC = new DotTypeConfirmation();
                lC.Owner = this;
                lC.confirmationWindow = ConfirmationWindowClass<ConfirmationWindowBase>.create(SystemStrings.str_sysConfirmationWindow);
                lC.confirmationWindow.setDescription("%REPLACE_DOT_TYPE?%");
                lC.confirmationWindow.setAcceptButtonText("%YES_BTN%");
                lC.confirmationWindow.setCancelButtonText("%NO_BTN%");
                lC.confirmationWindow.setActionDelegate(lC.ConfirmDotTypeReplace);
            } else {
                Dot lvDot = CheatManager.getLevelEditor().mySelectedDot;
                if (lvDot != null) {
                    lvDot.myData = myDotsDataList.getSelectedItem();
                    // Mirrors the chosen type into the text field so both controls show the same
                    // data.
                    myDotInputField.setValue(myDotsDataList.getSelectedItem().String, true);
                    EntityHelpers.RebuildChildSpots(SelectionManager.GetSingleSelected(), CheatManager.getLevelEditor());
                    CheatManager.getLevelEditor().RemoveDot(lvDot);
                }
            }
        }
        
        /// <summary>
        /// Carries the panel and its window into the accept delegate, which takes no arguments.
        /// </summary>
        private sealed class DotTypeConfirmation {
            public ConfirmationWindowBase confirmationWindow;
            public LocalDotPropertiesPanel Owner;

            /// <summary>
            /// Repeats the direct branch of OnDotTypeSelected, rereading the selected dot at accept
            /// time, then destroys the window whether or not a dot was selected.
            /// </summary>
            public void ConfirmDotTypeReplace() {
                Dot lvDot = CheatManager.getLevelEditor().mySelectedDot;
                if (lvDot != null) {
                    lvDot.myData = Owner.myDotsDataList.getSelectedItem();
                    Owner.myDotInputField.setValue(Owner.myDotsDataList.getSelectedItem().String, true);
                    EntityHelpers.RebuildChildSpots(SelectionManager.GetSingleSelected(), CheatManager.getLevelEditor());
                    CheatManager.getLevelEditor().RemoveDot(lvDot);
                }
                confirmationWindow.destroy();
            }
        }
    }
}
