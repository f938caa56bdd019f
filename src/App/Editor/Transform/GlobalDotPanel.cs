/*
 * Editor panel that shows whether the selected dot is locked and whether it is global or local,
 * and lets the user change both. It also offers buttons that reset the dot to its global placement
 * or to zero. onObjectCreated loads the layout and subscribes to DotMovedEvent. OnDotSelected must
 * be called for each newly selected dot, because it rebinds the control listeners to that dot.
 * Conversions go through DotsComponent registration, the level editor's AttachDot and a refresh of
 * all panels. The label switches to its moved text when DotsComponent.IsModified reports the dot.
 */
using App.Coloring;
using ni.events;
using ni.game.based.text;
using ni.game.spots;
using ni.leveleditor;
using ni.ui;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;

namespace App.Editor.Transform
{
    using Entity = Core.Entity;
    public class GlobalDotPanel : FoldableComponent
    {
        private static readonly Str strEditorGlobalDotPanelPath = Str.create("Data/Windows/EditorGlobalDotPanel");

        private CheckboxControl myLockDotMovingCheckbox;

        private CheckboxControl myGlobalDotCheckbox;

        private TextObjectTMP myGlobalDotLabel;

        private TextObjectTMP myGlobalDotData;

        private ButtonControl myResetGlobalButton;

        private ButtonControl myResetZeroButton;

        public override void onObjectCreated()
        {
            // The layout is loaded into a child panel and attached before the deep lookups below,
            // which search this object's subtree.
            myPanel = global::App.GameContext.windowManager.createAsControl<UIWindowBaseObject>("GlobalDotPanel");
            myPanel.loadFromFile(strEditorGlobalDotPanelPath);
            addChild(myPanel, default(Vector3), false);
            myLockDotMovingCheckbox = findChildByNameAndTypeDeep<CheckboxControl>("LockDotMovingCheckbox");
            myGlobalDotCheckbox = findChildByNameAndTypeDeep<CheckboxControl>("GlobalDotCheckbox");
            myGlobalDotLabel = findChildByNameAndTypeDeep<TextObjectTMP>("GlobalDotLabel");
            myGlobalDotData = findChildByNameAndTypeDeep<TextObjectTMP>("GlobalDotData");
            myResetGlobalButton = findChildByNameAndTypeDeep<ButtonControl>("ResetGlobalButton");
            myResetZeroButton = findChildByNameAndTypeDeep<ButtonControl>("ResetZeroButton");
            listenEvents<DotMovedEvent>(OnDotMoved);
        }

        public void OnDotSelected(Dot dot)
        {
            // The casts to UnityEngine.Object use Unity's overloaded comparison, so a destroyed
            // control also counts as null.
            if ((Object)myLockDotMovingCheckbox != (Object)null)
            {
                myLockDotMovingCheckbox.setChecked(global::Core.LevelEditorController.IsDotLocked(dot));
                // Old listeners are cleared first because each selection adds new closures over
                // the current dot; without this, one click would also act on dots selected
                // earlier.
                myLockDotMovingCheckbox.removeAllListeners();
                myLockDotMovingCheckbox.addListener(delegate
                {
                    global::Core.LevelEditorController.SetDotLocked(dot, myLockDotMovingCheckbox.isChecked());
                    global::Spots.DotsComponent.SaveDot(dot, false);
                });
            }

            if ((Object)myGlobalDotCheckbox != (Object)null)
            {
                // The checkbox mirrors registration: checked means DotsComponent has the dot
                // registered as global.
                myGlobalDotCheckbox.setChecked(global::Spots.DotsComponent.IsRegistered(dot));
                myGlobalDotCheckbox.removeAllListeners();
                myGlobalDotCheckbox.addListener(delegate
                {
                    // The click has already toggled the box. Checked means convert to global: drop
                    // the local registration, clear myIsLocalDot and publish the dot as global.
                    // Unchecked does the reverse.
                    if (myGlobalDotCheckbox.isChecked())
                    {
                        global::Spots.DotsComponent.UnregisterLocalDot(dot);
                        dot.myIsLocalDot = false;
                        global::Spots.DotsComponent.PublishDot(dot);
                    }
                    else
                    {
                        global::Spots.DotsComponent.UnregisterDot(dot);
                        dot.myIsLocalDot = true;
                        global::Spots.DotsComponent.PublishLocalDot(dot);
                    }

                    // After either conversion, the dot is reattached to the single selected entity
                    // and the reset button is enabled to match the new state. Dot types are then
                    // saved, and all panels and the spot color are refreshed.
                    CheatManager.getLevelEditor().AttachDot(global::App.SelectionManager.GetSingleSelected(), dot);
                    myResetGlobalButton.setButtonEnabled(myGlobalDotCheckbox.isChecked());
                    global::Spots.DotsComponent.SaveDotTypes();
                    global::Core.LevelEditorController.levelEditorMainWindow.RefreshAllPanels();
                    CheatManager.getLevelEditor().updateSpotForDotColor(dot);
                });
                myResetGlobalButton.removeAllListeners();
                // Each reset button is sized to the width of its caption text.
                myResetGlobalButton.setWindowWidth(findChildByNameAndTypeDeep<TextObjectTMP>("ResetGlobalText").getWindowWidth());
                myResetGlobalButton.addListener(delegate
                {
                    // Needs a single selected entity and a registered global dot with the same
                    // myId, otherwise nothing changes. Only position and angle are copied back
                    // before the dot is reattached and refreshed.
                    global::Core.Entity levelObject = global::App.SelectionManager.GetSingleSelected();
                    if (levelObject != null)
                    {
                        Dot globalDotIfMoved = global::Spots.DotsComponent.GetGlobalDotById(dot.myId);
                        if (globalDotIfMoved != null)
                        {
                            dot.myPosition = globalDotIfMoved.myPosition;
                            dot.myAngle = globalDotIfMoved.myAngle;
                            CheatManager.getLevelEditor().AttachDot(levelObject, dot);
                            CheatManager.getLevelEditor().updateSpotForDotColor(dot);
                            CheatManager.getLevelEditor().updateSelectedDotPosition();
                        }
                    }
                });
                myResetZeroButton.removeAllListeners();
                myResetZeroButton.setWindowWidth(findChildByNameAndTypeDeep<TextObjectTMP>("ResetZeroText").getWindowWidth());
                myResetZeroButton.addListener(delegate
                {
                    global::Core.Entity levelObject2 = global::App.SelectionManager.GetSingleSelected();
                    if (levelObject2 != null)
                    {
                        // Sets position and angle to zero, then reattaches and refreshes the dot
                        // the same way as the global reset.
                        dot.myPosition = Vector3.zero;
                        dot.myAngle = 0;
                        CheatManager.getLevelEditor().AttachDot(levelObject2, dot);
                        CheatManager.getLevelEditor().updateSpotForDotColor(dot);
                        CheatManager.getLevelEditor().updateSelectedDotPosition();
                    }
                });
            }

            // These lines run for every selection, outside the null checks. The data text and the
            // reset button apply only to registered dots, so an unregistered dot shows empty data
            // and a hidden reset button.
            UpdateGlobalDotLabel(dot);
            myGlobalDotData.setTextAsIs(global::Spots.DotsComponent.IsRegistered(dot) ? dot.myData.String : string.Empty);
            myResetGlobalButton.setActive(global::Spots.DotsComponent.IsRegistered(dot));
        }

        private void UpdateGlobalDotLabel(Dot dot)
        {
            if (global::Spots.DotsComponent.IsModified(dot))
            {
                myGlobalDotLabel.setTextAsIs("Global dot (moved)");
            }
            else
            {
                myGlobalDotLabel.setTextAsIs("Global dot");
            }
        }

        /// <summary>
        /// Reacts only in editor mode while this panel is active in the hierarchy. The event
        /// refreshes the label alone, not the data text or the buttons.
        /// </summary>
        private void OnDotMoved(DotMovedEvent movedEvent)
        {
            if (!global::App.GameContext.EditorMode || !isActiveDeeply())
            {
                return;
            }

            UpdateGlobalDotLabel(movedEvent.dot);
        }
    }
}
