/*
 * Shows a scrollable list of object names as rows or tiles, each with a preview and a name, and
 * tracks which item the user picked. SetTileMode must be called before SetObjects. SetObjects
 * clears the selection, picks the template and spacing for the current mode and hands
 * ProvideItemView to the grid to fill each item view. Each view gets an ObjectButtonHandler
 * holding its index; pressing it disables that button as the selection mark and calls the delegate
 * from SetSelectItemDelegate. After that, GetSelectedObjectName returns the chosen name. With
 * myShowSpots set the preview is a Spot typed by the item index, otherwise an animator built from
 * the item name.
 */
using System.Collections.Generic;
using App.Processing;
using Spots;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.leveleditor;
using ni.ui;
using ni.ui.controls;
using ni.ui.controls.scroll;
using ni.utils.material;
using ni.utils.str;
using UnityEngine;

namespace App.Editor.Transform {
    public class ObjectPalette : NISlideAreaNew {
        public bool myShowSpots;
        private bool myTileMode;

        public void SetTileMode(bool i) {
            myTileMode = i;
        }

        private string myRowTemplatePath = "Data/Windows/EditorObjectRowTemplate";
        private string myTileTemplatePath = "Data/Windows/EditorObjectTileTemplate";
        /// <summary>
        /// -1 means nothing is selected; any other value indexes myObjectsNamesList.
        /// </summary>
        private int mySelectedItemIndex = -1;
        private ActionHandler mySelectItemDelegate;
        /// <summary>
        /// The button currently disabled as the selection mark, re-enabled when another item is
        /// pressed.
        /// </summary>
        private ButtonControl mySelectedButton;

        /// <summary>
        /// The full name appears on hover only when the text is wider than the handler's limit;
        /// leaving the button hides it.
        /// </summary>
        private static void AttachOverflowTooltip(BaseObject i, TextObjectTMP k) {
            OverflowTooltipHandler lC = new OverflowTooltipHandler();
            lC.text = k;
            i.setBubbleListener(EventDispatcher._hoverEnterEvent, lC.ShowWidthWarning);
            i.setBubbleListener(EventDispatcher._hoverLeaveEvent, e => CheatManager.hideErrorText());
        }

        /// <summary>
        /// Half-size limits that a preview is scaled to fit, one per layout mode.
        /// </summary>
        private static readonly Vector2 myRowExtents = new Vector2(0.12f, 0.12f);
        private static readonly Vector2 myTileExtents = new Vector2(0.5f, 0.5f);

        private List<Str> myObjectsNamesList;

        /// <summary>
        /// The selection is cleared before the grid is rebuilt, so an old index cannot point into
        /// the new list.
        /// </summary>
        public void SetObjects(List<Str> i) {
            myObjectsNamesList = i;
            mySelectedItemIndex = -1;
            resetContent();
            IGridLayoutNew k = getContentContainer();
            if (myTileMode) {
                k.setGridItemTemplate(myTileTemplatePath);
                k.setParameters(2, 0, 0.05f, 0.05f);
            } else {
                k.setGridItemTemplate(myRowTemplatePath);
                k.setParameters(1, 0, 0f, 0.05f);
            }
            k.setup((uint)myObjectsNamesList.Count, ProvideItemView);
        }

        /// <summary>
        /// Called by the grid for each item index. Existing MeshAnimator children in the container
        /// are destroyed first, so a repeated call does not stack previews.
        /// </summary>
        private void ProvideItemView(int i, IWindowControl k) {
            ObjectButtonHandler lC = new ObjectButtonHandler();
            lC.Owner = this;
            lC.ItemIndex = i;
            BaseObject lvI = (BaseObject)k;
            Str lvO = myObjectsNamesList[lC.ItemIndex];
            lC.buttonControl = lvI.findChildByNameAndTypeDeep<ButtonControl>("ObjectButton");
            if (myTileMode) {
                lC.buttonControl.setWindowWidth(1.1f);
                lC.buttonControl.setWindowHeight(1.1f);
            } else {
                lC.buttonControl.setWindowWidth(2.175f);
                lC.buttonControl.setWindowHeight(0.25f);
            }
            lC.buttonControl.setListener(lC.OnButtonPressed);
            // When views are rebuilt, the stored index restores both the disabled look and
            // mySelectedButton for the selected item.
            if (mySelectedItemIndex == lC.ItemIndex) {
                mySelectedButton = lC.buttonControl;
                lC.buttonControl.setButtonEnabled(false, true);
            } else {
                lC.buttonControl.setButtonEnabled(true, true);
            }
            NIContainer lvL = lvI.findChildByNameAndTypeDeep<NIContainer>("ObjectAnimatorContainer");
            Spot lvM = lvI.findChildByNameAndTypeDeep<Spot>("Spot");
            if (myShowSpots) {
                lvL.setActive(false);
                lvM.setActive(true);
                lvM.setup(0.16f, true);
                lvM.setType(lC.ItemIndex);
                lvM.stencilMask = 0xFF;
                lvM.stencilComp = 3;
                lvM.updateShader();
            } else {
                lvL.setActive(true);
                lvM.setActive(false);
                lvL.forEachChildren<MeshAnimator>(animator => {
                    animator.destroy();
                    return true;
                }, true);
                // A preview is built only when checkAnimatorType returns false for the name in
                // window mode; otherwise the container stays empty.
                if (!AnimatorRegistry.checkAnimatorType(lvO, MeshAnimator.Mode.Window)) {
                    BaseObject lvP = AnimatorRegistry.createFromJson<BaseObject>(lvO);
                    MeshAnimator lvQ = lvP as MeshAnimator;
                    if (lvQ != null) {
                        lvQ.setSequence(lvQ.getDefaultSequence(), SequenceSwitchType.Normal);
                        lvQ.setCameraIndex(6);
                    }
                    // Particle parts are destroyed so the preview keeps none of them.
                    IReadOnlyList<SequencePart> lvR = lvP.getParts();
                    for (int j = 0; j < lvR.Count; j++) {
                        ParticlesObject lvS = lvR[j].mySequencePart as ParticlesObject;
                        if (lvS != null) {
                            lvS.destroy();
                        }
                    }
                    lvP.stencilMask = 0xFF;
                    lvP.stencilComp = 3;
                    lvP.updateShader();
                    Bounds lvT = lvP.calculateMaxAABB();
                    // Spline animators are measured by their current frame bounds instead of their
                    // maximum bounds.
                    if (lvP.getAnimatorType() == SystemStrings.str_splineAnimator) {
                        lvT = lvP.calculateFrameAABB();
                    }
                    float lvU = 1;
                    Vector2 lvV = myTileMode ? myTileExtents : myRowExtents;
                    // Scales the preview to fit the mode's extents on the tighter axis. Tile
                    // extents 0.5 with bounds extents (2, 1) give min(0.25, 0.5) = 0.25. A zero
                    // extent on either axis leaves the scale at 1 and avoids a division by zero.
                    if (lvT.extents.x > 0 && lvT.extents.y > 0) {
                        lvU = Mathf.Min(lvV.x/lvT.extents.x, lvV.y/lvT.extents.y);
                    }
                    lvP.transform.localScale *= lvU;
                    AnimationComponent lvW = lvP.getEntity().getComponent<AnimationComponent>(AnimationComponent.index);
                    if (lvW != null) {
                        lvW.SetPaused(true);
                    }
                    lvL.addChild(lvP, default, false);
                    // Shifts by the bounds centre times the same scale, so the scaled bounds are
                    // centred on the container.
                    lvP.transform.localPosition -= lvT.center*lvU;
                }
            }

            #region TextName
            TextObjectTMP lvN = lvI.findChildByNameAndTypeDeep<TextObjectTMP>("ObjectNameText");
            if (lvN != null) {
                AttachOverflowTooltip(lC.buttonControl, lvN);
                lvN.setTextAsIs(lvO.String);
                // The name text gets the same stencil values as the preview through its shared
                // font material.
                lvN.getTextMesh().fontSharedMaterial.SetFloat(MaterialUtils._Stencil, 0xFF);
                lvN.getTextMesh().fontSharedMaterial.SetFloat(MaterialUtils._StencilComp, 3);
            }
            #endregion
        }
        
        private sealed class OverflowTooltipHandler {
            public TextObjectTMP text;

            public void ShowWidthWarning(IEvent i) {
                // Compares the rendered width against a fixed 1.6 and, when it is wider, shows the
                // full text through the error text display.
                if (text.getTextWidth() > 1.6) {
                    CheatManager.showErrorText(text.getText(), -1);
                }
            }
        }
        
        private sealed class ObjectButtonHandler {
            public ButtonControl buttonControl;
            public int ItemIndex;
            public ObjectPalette Owner;

            /// <summary>
            /// Keeps one button disabled: the previous one is re-enabled before this one is
            /// disabled and stored.
            /// </summary>
            public void OnButtonPressed(ButtonBaseControl i) {
                if (Owner.mySelectedButton != null) {
                    Owner.mySelectedButton.setButtonEnabled(true, true);
                }
                buttonControl.setButtonEnabled(false, true);
                Owner.mySelectedButton = buttonControl;
                Owner.SetSelectedIndex(ItemIndex);
                Owner.mySelectItemDelegate?.Invoke();
            }
        }

        private void SetSelectedIndex(int i) {
            mySelectedItemIndex = i;
        }

        public void SetSelectItemDelegate(ActionHandler i) {
            mySelectItemDelegate = i;
        }

        /// <summary>
        /// Returns Str.Empty when no list was set, nothing is selected, or the stored index is past
        /// the end of the list.
        /// </summary>
        public Str GetSelectedObjectName() {
            if (myObjectsNamesList != null && mySelectedItemIndex != -1 && myObjectsNamesList.Count > mySelectedItemIndex) {
                return myObjectsNamesList[mySelectedItemIndex];
            }
            return Str.Empty;
        }
    }
}
