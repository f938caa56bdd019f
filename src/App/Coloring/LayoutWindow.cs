/*
 * Edits how a child object is aligned inside its Window-mode parent through two three-by-three
 * grids of checkboxes: one for the anchor and one for the layout type. bind finds the layout that
 * positions the target among its parent's layouts, ticks the matching box in each grid and
 * attaches click handlers. An anchor click changes the anchor on that layout. A layout click swaps
 * in a new layout type that keeps its relative object, anchor and offsets. After either change,
 * the scan root is laid out again with positions preserved.
 */
using System;
using System.Collections.Generic;
using ni.ui;
using UnityEngine;
using ni.animation;
using ni.animation.mesh;
using ni.ui.alignment;
using ni.ui.controls;
using ni.algo.graph;
using ni.game.based;
using ni.game.based.text;
using ni.utils.str;
using ni.utils.math;

namespace App.Coloring
{
    public class LayoutWindow : ni.animation.mesh.MeshAnimator, Animation2.IPropertyWindow
    { 
        /// <summary>
        /// The currently ticked box in each grid. It is null until a bind reaches the selection
        /// step, and it is unticked at the start of every bind.
        /// </summary>
        CheckboxControl myAnchorCheckBox;
        CheckboxControl myLayoutCheckBox;

        /// <summary>
        /// The boxes of each grid, taken from named containers in the loaded template. Their order
        /// is the index order used by the mapping methods below: 0 to 8, row by row from left-top
        /// to right-bottom.
        /// </summary>
        IReadOnlyList<CheckboxControl> myAnchorCheckBoxes;
        IReadOnlyList<CheckboxControl> myLayoutCheckBoxes;

        ni.game.based.text.TextObjectTMP myRelativeName;

        /// <summary>
        /// Read by the click handlers when they run, so they act on the most recently bound object.
        /// </summary>
        BaseObject myBaseObject;

        public override void onObjectCreated()
	    {
            base.onObjectCreated();
            name = "LayoutWindow";
		    {
                // These lookups expect the template to hold containers with exactly these names.
                ni.ui.CheckBoxItemContainer anchorContainer = findChildByNameAndTypeDeep<ni.ui.CheckBoxItemContainer>("anchorCheckboxesContainer");
                myAnchorCheckBoxes = anchorContainer.getItems();
            }
            {
                ni.ui.CheckBoxItemContainer layoutContainer = findChildByNameAndTypeDeep<ni.ui.CheckBoxItemContainer>("layoutCheckBoxesContainer");
                myLayoutCheckBoxes = layoutContainer.getItems();
            }
		    myRelativeName = findChildByNameAndTypeDeep<TextObjectTMP>("relativeName");
	    }

        void resetAllCheckBoxes()
	    {
		    for (int i = 0; i < myAnchorCheckBoxes.Count; i++)
                myAnchorCheckBoxes[i].setChecked(false);

            for (int i = 0; i < myLayoutCheckBoxes.Count; i++)
                myLayoutCheckBoxes[i].setChecked(false);
	    }

        /// <summary>
        /// Rebinds to target; nothing is selected for scanRoot itself or when the parent is not a
        /// Window-mode MeshAnimator.
        /// </summary>
        public void bind(BaseObject target, BaseObject scanRoot)
	    {
		    myBaseObject = target;
		    // Clears the label and the previous ticks first, so an early return below leaves the
		    // window showing no selection.
		    myRelativeName.setText("", "");
            if(myAnchorCheckBox != null) { myAnchorCheckBox.setChecked(false); }
            if(myLayoutCheckBox != null) { myLayoutCheckBox.setChecked(false); }
		    if (myBaseObject  == scanRoot)
                return;

            MeshAnimator parent = myBaseObject.Parent as MeshAnimator;
            // Only a Window-mode MeshAnimator parent is edited; any other parent is logged as an
            // error and left alone.
            if(parent == null || parent.getMode()  != MeshAnimator.Mode.Window)
            {
                GameContext.GetLogger(LogLevel.error)?.Log("Родитель контейнер(не мешаниматор) динамически наполняется");
                return;
            }

            // getLayout may return a left-top fallback, in which case box 0 of each grid is
            // ticked.
            Layout look = getLayout(myBaseObject);
            setRelativeName(look);

            myAnchorCheckBox = myAnchorCheckBoxes[getAnchorIndex(look.Anchor)];
            myAnchorCheckBox.setChecked(true);
            myLayoutCheckBox = myLayoutCheckBoxes[getCheckboxIndex(look)];
            myLayoutCheckBox.setChecked(true);

            for (int i = 0; i < myAnchorCheckBoxes.Count; i++)
            {
                // A per-iteration copy is needed because the loop variable is shared by all
                // closures. Without it, every handler would see the final value, Count, and index
                // past the end of the grid.
                int localI = i;
                myAnchorCheckBoxes[i]
                    .setBubbleListener(EventDispatcher._leftClickEvent, 
                    delegate(IEvent evt)
                    {
                        myAnchorCheckBox.setChecked(false);
                        myAnchorCheckBox = myAnchorCheckBoxes[localI];
                        // The layout is looked up again at click time and the new anchor is set on
                        // it; then the scan root is relaid with positions kept.
                        getLayout(myBaseObject).setNewAnchor(getAnchorFromCheckbox(localI));
                        scanRoot.layoutPreservingPosition();
                    });
            }
            
            for (int i = 0; i < myLayoutCheckBoxes.Count; i++)
            {
                int localI = i;
                myLayoutCheckBoxes[i].
                    setBubbleListener(EventDispatcher._leftClickEvent,
                    delegate(IEvent evt)
                    {
                        myLayoutCheckBox.setChecked(false);
                        myLayoutCheckBox = myLayoutCheckBoxes[localI];
                        Layout current = getLayout(myBaseObject);
                        // Only the type changes. For example, box 4 turns a LeftTopLayout into a
                        // CenterLayout with the same relative object, anchor and offsets. The swap
                        // is made on the parent captured at bind time.
                        Layout replacement = getLayoutFromCheckbox(localI, myBaseObject, current.Relative, current);
                        replaceLayout(parent, current, replacement);
                        scanRoot.layoutPreservingPosition();
                    });
            }
        }

        /// <summary>
        /// Entry point used by the object tree window: each clicked object arrives here with the
        /// tree's root as scanRoot.
        /// </summary>
        void Animation2.IPropertyWindow.BindObject(BaseObject target, BaseObject rootParent)
        {
            bind(target, rootParent);
        }

        void setRelativeName(Layout layout)
        {
            // Shows the name of the layout's Relative object after a fixed label prefix.
            myRelativeName.setText("Привязан к: " + layout.Relative.name, "");
        }

        static void replaceLayout(BaseObject target, Layout oldLayout, Layout newLayout)
        {
            // Swaps oldLayout for newLayout in place. The normal list is searched first, then the
            // tail list, and the new layout is inserted at the old one's index in the same list;
            // for example, [A, B, C] with B replaced by N becomes [A, N, C]. A null or unfound
            // oldLayout just appends newLayout to the normal list.
            List<Layout> layouts = target.getLayouts(true);
            List<Layout> tailLayouts = target.getTailLayouts(true);

            if (oldLayout == null)
                layouts.Add(newLayout);
            else
            {
                bool isTail = false;
                int index = layouts.IndexOf(oldLayout);
                if (index != -1)
                {
                    target.removeLayout(oldLayout);
                }
                else
                {
                    index = tailLayouts.IndexOf(oldLayout);
                    if (index != -1)
                    {
                        isTail = true;
                        target.removeTailLayout(oldLayout);
                    }
                }

                if (index != -1)
                {
                    if (isTail)
                        tailLayouts.Insert(index, newLayout);
                    else
                        layouts.Insert(index, newLayout);
                }
                else
                    layouts.Add(newLayout);
            }
        }

        /// <summary>
        /// Finds the first layout of target's parent whose What is target, searching the normal
        /// list before the tail list. A single-edge Left, Right, Top or Bottom match is logged, and
        /// a left-top fallback is returned that is not added to the parent. When nothing matches,
        /// the same fallback with zero offsets is appended to the parent's normal list and
        /// returned. target must have a parent.
        /// </summary>
        public static Layout getLayout(BaseObject target)
        {
            BaseObject parent = target.Parent;
            List<Layout> layouts = parent.getLayouts(true);

            Layout defaultLayout = new LeftTopLayout(target, parent, Anchor.LEFT_TOP, 0, 00);

            for (int i = 0; i < layouts.Count; i++)
            {
                // SameSizeAs, SameHeightAs and SameWidthAs are checked first, so they are skipped
                // even when their What is target.
                if((layouts[i] is SameSizeAs) ||
                    (layouts[i] is SameHeightAs) ||
                    (layouts[i] is SameWidthAs))
                {
                    continue;
                }

                if(layouts[i].What.Equals(target) &&
                    ((layouts[i] is Left) ||
                    (layouts[i] is Right) ||
                    (layouts[i] is Top) ||
                    (layouts[i] is Bottom)))
                    {
                        GameContext.GetLogger(LogLevel.error)?.Log("Пока нету возможности регулировать данный тип привязок ретур LT");
                        return defaultLayout;
                    }

                if (layouts[i].What.Equals(target))
                    return layouts[i];
            }

            layouts = parent.getTailLayouts(true);
            for (int i = 0; i < layouts.Count; i++)
            {
                if ((layouts[i] is SameSizeAs) ||
                    (layouts[i] is SameHeightAs) ||
                    (layouts[i] is SameWidthAs))
                {
                    continue;
                }

                if (layouts[i].What.Equals(target) &&
                    ((layouts[i] is Left) ||
                    (layouts[i] is Right) ||
                    (layouts[i] is Top) ||
                    (layouts[i] is Bottom)))
                {
                    GameContext.GetLogger(LogLevel.error)?.Log("Пока нету возможности регулировать данный тип привязок ретур LT");
                    return defaultLayout;
                }

                if (layouts[i].What.Equals(target))
                    return layouts[i];
            }
            GameContext.GetLogger(LogLevel.error)?.Log("Привязка не найдена, установка верхней левой привязки к паренту ретур LT");
            replaceLayout(parent, null, defaultLayout);
            return defaultLayout;
        }

        /// <summary>
        /// Maps a grid index to its anchor, row by row: 0 to 2 are the top row, 3 to 5 the middle
        /// and 6 to 8 the bottom. Any other index is logged and throws.
        /// </summary>
        Anchor getAnchorFromCheckbox(int checkBoxIndex)
        {
            switch (checkBoxIndex)
            {
                case 0: return Anchor.LEFT_TOP;
                case 1: return Anchor.TOP;
                case 2: return Anchor.RIGHT_TOP;
                case 3: return Anchor.LEFT;
                case 4: return Anchor.CENTER;
                case 5: return Anchor.RIGHT;
                case 6: return Anchor.LEFT_BOTTOM;
                case 7: return Anchor.BOTTOM;
                case 8: return Anchor.RIGHT_BOTTOM;
            }
            GameContext.GetLogger(LogLevel.error)?.Log("Некорректный индекс якоря для чекбокса");
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Builds a new layout of the type at the grid index, in the same order as the anchors,
        /// copying anchor and offsets from withWhat. An index outside 0 to 8 is logged and throws.
        /// </summary>
        static Layout getLayoutFromCheckbox(int checkBoxIndex, BaseObject what, BaseObject relative, Layout withWhat)
        {
            switch (checkBoxIndex)
            {
                case 0: return new LeftTopLayout(what, relative, withWhat.Anchor, withWhat.OffsetX, withWhat.OffsetY);
                case 1: return new CenterTopLayout(what, relative, withWhat.Anchor, withWhat.OffsetX, withWhat.OffsetY);
                case 2: return new RightTopLayout(what, relative, withWhat.Anchor, withWhat.OffsetX, withWhat.OffsetY);
                case 3: return new LeftCenterLayout(what, relative, withWhat.Anchor, withWhat.OffsetX, withWhat.OffsetY);
                case 4: return new CenterLayout(what, relative, withWhat.Anchor, withWhat.OffsetX, withWhat.OffsetY);
                case 5: return new RightCenterLayout(what, relative, withWhat.Anchor, withWhat.OffsetX, withWhat.OffsetY);
                case 6: return new LeftBottomLayout(what, relative, withWhat.Anchor, withWhat.OffsetX, withWhat.OffsetY);
                case 7: return new CenterBottomLayout(what, relative, withWhat.Anchor, withWhat.OffsetX, withWhat.OffsetY);
                case 8: return new RightBottomLayout(what, relative, withWhat.Anchor, withWhat.OffsetX, withWhat.OffsetY);
            }
            GameContext.GetLogger(LogLevel.error)?.Log("Некорректный индекс привязки для чекбокса");
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Inverse of getAnchorFromCheckbox. An unknown anchor type throws without being logged.
        /// </summary>
        static int getAnchorIndex(Anchor anchor)
        {
            switch (anchor.AnchorType)
            {
                case AnchorType.lt: return 0;
                case AnchorType.ct: return 1;
                case AnchorType.rt: return 2;
                case AnchorType.lc: return 3;
                case AnchorType.cc: return 4;
                case AnchorType.rc: return 5;
                case AnchorType.lb: return 6;
                case AnchorType.cb: return 7;
                case AnchorType.rb: return 8;
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Inverse of getLayoutFromCheckbox. An unrecognised layout type is logged and falls back
        /// to index 0, so the left-top box is ticked.
        /// </summary>
        static int getCheckboxIndex(Layout anchoring)
        {
            if (anchoring is LeftTopLayout) return 0;
            if(anchoring is CenterTopLayout) return 1;
            if(anchoring is RightTopLayout) return 2;
            if(anchoring is LeftCenterLayout) return 3;
            if(anchoring is CenterLayout) return 4;
            if(anchoring is RightCenterLayout) return 5;
            if(anchoring is LeftBottomLayout) return 6;
            if(anchoring is CenterBottomLayout) return 7;
            if(anchoring is RightBottomLayout) return 8;
            Debug.LogError("Не известный чекбокс для лайаута:" + anchoring);
            return 0;
        }
    }
}
