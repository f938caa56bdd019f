/*
 * Edits the size constraints, size and layout offsets of one bound object, and draws draggable
 * markers around its bounds. BindObject is the entry point. It stores the object and root parent,
 * loads the current values into the spin controls, and wires delegates that write edits back to
 * the object's CalcVars or to the parent's layouts; each edit relayouts the root parent. On every
 * update the markers are redrawn at the object's bounds, and dragging the center marker shifts the
 * layout offsets and then rebinds. The save button writes the root parent's layouts and parts back
 * to its JSON file and reloads it from the registry.
 */
using ni.ui.alignment;

namespace App.Coloring;

using System.Collections.Generic;
using System.Text;
using Animation2;
using Collections;
using ni;
using ni.ui;
using ni.ui.controls;
using ni.game.based;
using ni.animation;
using ni.animation.mesh;
using ni.game.based.text;
using ni.game.based.ui;
using ni.utils.calc;
using ni.utils.math;
using ni.serialization;
using UnityEngine;

public class PropertyWindow : MeshAnimator, IPropertyWindow
{
    private NISpinControlNew myMinWidthSpinControl;
    private NISpinControlNew myMinHeigtSpinControl;
    private NISpinControlNew myWidthSpinControl;
    private NISpinControlNew myHeigtSpinControl;
    private NISpinControlNew myMaxWidthSpinControl;
    private NISpinControlNew myMaxHeigtSpinControl;
    private NISpinControlNew myXOffsetSpinControll;
    private NISpinControlNew myYOffsetSpinControl;
    private NISpinControlNew myXSizeOffsetSpinControl;
    private NISpinControlNew myYSizeOffsetSpinControl;
    private ButtonControl mySaveButton;
    /// <summary>
    /// Reused each frame for the marker positions: four corners, then the center at index 4 when no
    /// drag is active.
    /// </summary>
    private readonly ItemList<Vector3> rubberPosition = new ItemList<Vector3>(8);
    BaseObject myBaseObject;
    BaseObject myRootParent;
    /// <summary>
    /// Static, so one drag flag is shared by every PropertyWindow instance. It is set while the
    /// center marker is dragged.
    /// </summary>
    static bool dragActivated = false;
    /// <summary>
    /// Created on the first draw and repositioned afterwards. Index i matches index i of
    /// rubberPosition, and index 4 is the draggable center marker.
    /// </summary>
    readonly List<MeshAnimator> myRubberSquares = new List<MeshAnimator>();

    public override void onObjectCreated()
    {
        base.onObjectCreated();
        name = "ObjectPropertyWindow";
        mySaveButton = findChildByNameAndTypeDeep<ButtonControl>("button");
        mySaveButton.findChildByNameAndTypeDeep<TextObjectTMP>("text").setText("Сохранить");
        myMinWidthSpinControl = findChildByNameAndTypeDeep<NISpinControlNew>("minWidthSpinControl");
        myMinHeigtSpinControl = findChildByNameAndTypeDeep<NISpinControlNew>("minHeightSpinControl");
        myWidthSpinControl = findChildByNameAndTypeDeep<NISpinControlNew>("widthSpinControl");
        myHeigtSpinControl = findChildByNameAndTypeDeep<NISpinControlNew>("heightSpinControl");
        myMaxWidthSpinControl = findChildByNameAndTypeDeep<NISpinControlNew>("maxWidthSpinControl");
        myMaxHeigtSpinControl = findChildByNameAndTypeDeep<NISpinControlNew>("maxHeightSpinControl");
        myXOffsetSpinControll = findChildByNameAndTypeDeep<NISpinControlNew>("xOffsetSpinControl");
        myYOffsetSpinControl = findChildByNameAndTypeDeep<NISpinControlNew>("yOffsetSpinControl");
        myXSizeOffsetSpinControl = findChildByNameAndTypeDeep<NISpinControlNew>("xSizeOffsetSpinControl");
        myYSizeOffsetSpinControl = findChildByNameAndTypeDeep<NISpinControlNew>("ySizeOffsetSpinControl");
    }

    protected override void onUpdateEvent()
    {
        base.onUpdateEvent();
        // Does nothing until BindObject has set myBaseObject, because drawVisibleBounds returns on
        // null.
        drawVisibleBounds(myBaseObject);
    }
  
    /// <summary>
    /// Empties all ten spin controls so values from a previously bound object don't remain before
    /// the new ones are set.
    /// </summary>
    private void clearSpinControl()
    {
        myMinWidthSpinControl.clear();
        myMinHeigtSpinControl.clear();
        myWidthSpinControl.clear();
        myHeigtSpinControl.clear();
        myMaxWidthSpinControl.clear();
        myMaxHeigtSpinControl.clear();
        myXOffsetSpinControll.clear();
        myYOffsetSpinControl.clear();
        myXSizeOffsetSpinControl.clear();
        myYSizeOffsetSpinControl.clear();
    }

    /// <summary>
    /// Destroys the markers and empties the list, so the next drawVisibleBounds call creates a
    /// fresh set.
    /// </summary>
    public void destroyVisiableBounds()
    {
        for (int i = 0; i < myRubberSquares.Count; i++)
        {
            myRubberSquares[i].destroy();
        }

        myRubberSquares.Clear();
    }
    
    /// <summary>
    /// Converts the object's local max AABB to world coordinates by adding its position. Example:
    /// position (10,5) with bounds min (-2,-1) and max (2,1) gives corners (8,4), (8,6), (12,6),
    /// (12,4) and a center at (10,5) when the bounds center is (0,0).
    /// </summary>
    private void drawVisibleBounds(BaseObject target)
    {
        if(target == null) return;
        var position = target.transform.position;
        var bounds = target.calculateMaxAABB();

        float minX = position.x + bounds.min.x;
        float minY = position.y + bounds.min.y;
        float maxX = position.x + bounds.max.x;
        float maxY = position.y + bounds.max.y;
        float centerX = position.x + bounds.center.x;
        float centerY = position.y + bounds.center.y;

        // Order is bottom-left, top-left, top-right, bottom-right, then center; the center's index
        // 4 is what gets the drag listeners below.
        rubberPosition.clear();

        rubberPosition.add(new Vector3(minX, minY, 0));
        rubberPosition.add(new Vector3(minX, maxY, 0));
        rubberPosition.add(new Vector3(maxX, maxY, 0));
        rubberPosition.add(new Vector3(maxX, minY, 0));
        // While dragging, the center is left out, so the update loop below moves only the four
        // corners and does not pull the dragged marker back.
        if (!dragActivated)
        {
            rubberPosition.add(new Vector3(centerX, centerY, 0));
        }
        // The loop runs over rubberPosition, so during a drag only squares 0 to 3 are
        // repositioned.
        if (myRubberSquares.Count > 0)
        {
            for (int i = 0; i < rubberPosition.GetCount(); i++)
            {
                myRubberSquares[i].transform.position = rubberPosition.get(i);
            }
        }
            else
        {
            // Markers are parented to the object's parent, get 0.45 alpha and are ignored when
            // their parent resizes, so they don't change the layout they show.
            for (int i = 0; i < rubberPosition.GetCount(); i++)
            {
                var square = createRubberSquare(target.Parent, 0.15f);
                square.setAlpha(0.45f);
                square.IgnoredChildForResize = true;
                myRubberSquares.Add(square);
                square.name = "rubber square";
                square.transform.position = rubberPosition.get(i);
            }
                // Drag start sets the shared flag. On drop the flag is cleared and BindObject runs
                // again, which refreshes the spin controls with the offsets changed by the drag.
                myRubberSquares[4].setDDListeners(() =>
                    {
                        dragActivated = true;
                    }, onSquareDragged,
                    () =>
                    {
                        dragActivated = false;
                        BindObject(myBaseObject, myRootParent);
                    });
            myRubberSquares[4].enableDD(true);
        }
    }

    /// <summary>
    /// Moves the dragged marker to p, adds p's x and y to the offsets of the layout that
    /// LayoutWindow returns for the bound object, and moves the bound object to p as well.
    /// </summary>
    private void onSquareDragged(Vector3 p, BaseObject baseObject)
    {
        baseObject.moveTo(p);
       var layout= LayoutWindow.getLayout(myBaseObject);
       layout.OffsetX += p.x;
       layout.OffsetY += p.y;
        myBaseObject.moveTo(p);
    }

    /// <summary>
    /// Rebinds all controls to baseObject. Every edit calls rootParent.layoutPreservingPosition()
    /// so that the whole tree is laid out again without moving it on screen.
    /// </summary>
    public void BindObject(BaseObject baseObject, BaseObject rootParent)
    {
        myBaseObject = baseObject;
        myRootParent = rootParent;
        // Clearing first keeps no stale value from the previous object when a control has nothing
        // to show for the new one.
        clearSpinControl();
        drawVisibleBounds(baseObject);
        var alignmentHolder = baseObject.getAlignmentHolder();
        CalcVar calcWidth = alignmentHolder.getWidthCalcVar();
        CalcVar calcHeight = alignmentHolder.getHeightCalcVar();
        // Min and max controls use -1 to mean "no limit". It is shown when the CalcVar has no
        // bound, and typing -1 removes the bound.
        initSpinControl(baseObject, rootParent, myMinWidthSpinControl, calcWidth);
        initSpinControl(baseObject, rootParent, myMinHeigtSpinControl, calcHeight);
        initMaxSpinControl(baseObject, rootParent, myMaxWidthSpinControl, calcWidth);
        initMaxSpinControl(baseObject, rootParent, myMaxHeigtSpinControl, calcHeight);
        // The width and height controls clamp typed values to the current CalcVar min and max
        // before they are applied.
        initResizeSpinControl(myWidthSpinControl, calcWidth);
        initResizeSpinControl(myHeigtSpinControl, calcHeight);

        myWidthSpinControl.setValue(baseObject.getWindowWidth(), true);
        myHeigtSpinControl.setValue(baseObject.getWindowHeight(), true);
        // After layout the control shows the width the object actually has, not the typed value.
        myWidthSpinControl.setOnValueChangeDelegate(width =>
        {
            baseObject.setWindowWidth(width);
            rootParent.layoutPreservingPosition();
            myWidthSpinControl.setValue(baseObject.getWindowWidth(), false);
        });
        myHeigtSpinControl.setOnValueChangeDelegate(height =>
        {
            baseObject.setWindowHeight(height);
            rootParent.layoutPreservingPosition();
            myHeigtSpinControl.setValue(baseObject.getWindowHeight(), false);
        });
        // An X offset edit goes to the first layout that positions the object horizontally; if
        // none is found, the root is only relaid out.
        myXOffsetSpinControll.setOnValueChangeDelegate(x =>
        {
            var layout = getLayoutForXOffset(baseObject);
            if (layout != null)
            {
                layout.OffsetX = x;
            }

            rootParent.layoutPreservingPosition();
        });
        myYOffsetSpinControl.setOnValueChangeDelegate(y =>
        {
            var layout = getLayoutForYOffset(baseObject);
            if (layout != null)
            {
                layout.OffsetY = y;
            }

            rootParent.layoutPreservingPosition();
        });
        // Shows the current offsets, with 0 when no matching layout exists.
        myXOffsetSpinControll.setValue(getOffsetX(baseObject), true);
        myYOffsetSpinControl.setValue(getOffsetY(baseObject), true);

        myXOffsetSpinControll.setOnValueChangeDelegate(x =>
        {
            var layout = getLayoutForXOffset(baseObject);
            if (layout != null)
            {
                layout.OffsetX = x;
            }

            rootParent.layoutPreservingPosition();
        });
        myYOffsetSpinControl.setOnValueChangeDelegate(y =>
        {
            var layout = getLayoutForYOffset(baseObject);
            if (layout != null)
            {
                layout.OffsetY = y;
            }

            rootParent.layoutPreservingPosition();
        });

        // The size-offset controls start hidden and are ignored for resizing; they are shown only
        // if a SameSizeAs, SameWidthAs or SameHeightAs layout targets the object.
        myXSizeOffsetSpinControl.setActive(false);
        myYSizeOffsetSpinControl.setActive(false);
        myXSizeOffsetSpinControl.IgnoredChildForResize = true;
        myYSizeOffsetSpinControl.IgnoredChildForResize = true;
        // Matches come from the parent's regular layouts first and then its tail layouts. Each
        // later match sets the value again, so the displayed value comes from the last match for
        // that axis.
        var sizeOffsetlayouts = findSizeOffsetLayouts(baseObject);

        if (sizeOffsetlayouts.Count > 0)
        {
            for (int i = 0; i < sizeOffsetlayouts.Count; i++)
            {
                var layout = sizeOffsetlayouts[i];

                // SameSizeAs drives both axes, SameWidthAs only X and SameHeightAs only Y.
                if (layout is SameSizeAs sameSizeLayot)
                {
                    myXSizeOffsetSpinControl.setValue(sameSizeLayot.OffsetX, true);
                    myYSizeOffsetSpinControl.setValue(sameSizeLayot.OffsetY, true);
                    myXSizeOffsetSpinControl.setActive(true);
                    myYSizeOffsetSpinControl.setActive(true);
                    myXSizeOffsetSpinControl.IgnoredChildForResize = false;
                    myYSizeOffsetSpinControl.IgnoredChildForResize = false;
                    myXSizeOffsetSpinControl.setOnValueChangeDelegate(x =>
                    {
                        sameSizeLayot.OffsetX = x;
                        rootParent.layoutPreservingPosition();
                    });
                    myYSizeOffsetSpinControl.setOnValueChangeDelegate(y =>
                    {
                        sameSizeLayot.OffsetY = y;
                        rootParent.layoutPreservingPosition();
                    });
                }

                else if (layout is SameWidthAs sameWidthLayot)
                {
                    myXSizeOffsetSpinControl.setValue(sameWidthLayot.OffsetX, true);
                    myXSizeOffsetSpinControl.setActive(true);
                    myXSizeOffsetSpinControl.IgnoredChildForResize = false;
                    myXSizeOffsetSpinControl.setOnValueChangeDelegate(x =>
                    {
                        sameWidthLayot.OffsetX = x;
                        rootParent.layoutPreservingPosition();
                    });
                }

                else if (layout is SameHeightAs sameHeightLayot)
                {
                    myYSizeOffsetSpinControl.setValue(sameHeightLayot.OffsetY, true);
                    myYSizeOffsetSpinControl.setActive(true);
                    myYSizeOffsetSpinControl.IgnoredChildForResize = false;
                    myYSizeOffsetSpinControl.setOnValueChangeDelegate(y =>
                    {
                        sameHeightLayot.OffsetY = y;
                        rootParent.layoutPreservingPosition();
                    });
                }
            }
        }

        // Markers are destroyed before saving so they are not part of the serialized parts;
        // drawVisibleBounds creates them again on the next update.
        mySaveButton.setBubbleListener(EventDispatcher._leftClickEvent, _ =>
        {
            destroyVisiableBounds();
            serializeObjectProperty(rootParent);
        });
    }

    /// <summary>
    /// Clamps to max first, then to min. Example with min 50 and max 200: 250 gives 200, 30 gives
    /// 50, 120 stays 120.
    /// </summary>
    private static void initResizeSpinControl(NISpinControlNew control, CalcVar calcVar)
    {
        control.setOnValueUpdateDelegate(temp =>
        {
            float newWidth = temp;
            bool hasMaxValue = calcVar.hasMaxValue();
            bool hasMinValue = calcVar.hasMinValue();

            if (hasMaxValue)
            {
                float maxWidth = calcVar.getMaxValue();

                if (maxWidth < newWidth)
                {
                    return maxWidth;
                }
            }

            if (hasMinValue)
            {
                float minWidth = calcVar.getMinValue();

                if (minWidth > newWidth)
                {
                    return minWidth;
                }
            }

            return newWidth;
        });
    }

    private void initSpinControl(BaseObject baseObject, BaseObject rootParent, NISpinControlNew spinControl,
        CalcVar calcVar)
    {
        // When no min is set, the -1 sentinel is shown.
        if (!calcVar.hasMinValue())
        {
            spinControl.setValue(-1, true);
        }
        else
        {
            spinControl.setValue(calcVar.getMinValue(), true);
        }

        // Typing -1 removes the min. Values of zero or below are ignored, a min above the current
        // max is ignored, and an unchanged value is skipped to avoid a needless relayout.
        spinControl.setOnValueChangeDelegate(value =>
        {
            if (NIMathUtils.equal(value, -1))
            {
                calcVar.removeMinValue();
                updateSizeSpinControls(baseObject, rootParent);
                return;
            }

            // Example: with max 300, typing 400 is ignored and the old min stays in the CalcVar,
            // even though the control now shows 400.
            if (value <= 0) return;

            if (calcVar.hasMaxValue() && value > calcVar.getMaxValue()) return;

            if (!NIMathUtils.equal(value, calcVar.getMinValue()))
            {
                calcVar.setMinValue(value);
                updateSizeSpinControls(baseObject, rootParent);
            }
        });
    }

    /// <summary>
    /// Lays out the root first, so that the width and height read back afterwards reflect the new
    /// constraints.
    /// </summary>
    private void updateSizeSpinControls(BaseObject baseObject, BaseObject rootParent)
    {
        rootParent.layoutPreservingPosition();
        myWidthSpinControl.setValue(baseObject.getWindowWidth(), false);
        myHeigtSpinControl.setValue(baseObject.getWindowHeight(), false);
    }

    /// <summary>
    /// Mirrors initSpinControl for the max bound: -1 removes it, values of zero or below are
    /// ignored, and a max below the current min is ignored.
    /// </summary>
    private void initMaxSpinControl(BaseObject baseObject, BaseObject rootParent, NISpinControlNew spinControl,
        CalcVar calcVar)
    {
        if (!calcVar.hasMaxValue())
        {
            spinControl.setValue(-1, true);
        }
        else
        {
            spinControl.setValue(calcVar.getMaxValue(), true);
        }

        spinControl.setOnValueChangeDelegate(value =>
        {
            if (NIMathUtils.equal(value, -1))
            {
                calcVar.removeMaxValue();
                rootParent.layoutPreservingPosition();
                updateSizeSpinControls(baseObject, rootParent);
                return;
            }

            if (value <= 0) return;

            if (calcVar.hasMinValue() && value < calcVar.getMinValue()) return;

            if (!NIMathUtils.equal(value, calcVar.getMaxValue()))
            {
                calcVar.setMaxValue(value);
                rootParent.layoutPreservingPosition();
                updateSizeSpinControls(baseObject, rootParent);
            }
        });
    }

    /// <summary>
    /// Returns 0 when no horizontal positioning layout targets the object.
    /// </summary>
    private float getOffsetX(BaseObject baseObject)
    {
        var layout = getLayoutForXOffset(baseObject);

        if (layout != null)
        {
            return layout.OffsetX;
        }

        return 0;
    }

    private float getOffsetY(BaseObject baseObject)
    {
        var layout = getLayoutForYOffset(baseObject);

        if (layout != null)
        {
            return layout.OffsetY;
        }

        return 0;
    }

    /// <summary>
    /// Collects every SameSizeAs, SameHeightAs or SameWidthAs layout in the object's parent whose
    /// What is this object. Null layout lists are skipped.
    /// </summary>
    private List<Layout> findSizeOffsetLayouts(BaseObject baseObject)
    {
        var result = new List<Layout>();

        var parent = baseObject.Parent;
        // The argument false is used here, while the offset lookups below pass true.
        var layouts = parent.getLayouts(false);

        if (layouts != null)
        {
            for (int i = 0; i < layouts.Count; i++)
            {
                if (layouts[i] is SameSizeAs || layouts[i] is SameHeightAs || layouts[i] is SameWidthAs)
                {
                    if (layouts[i].What.Equals(baseObject))
                    {
                        result.Add(layouts[i]);
                    }
                }
            }
        }

        // Tail layouts are scanned after the regular ones, so their matches come later in the
        // result.
        layouts = parent.getTailLayouts(false);
        if (layouts != null)
        {
            for (int i = 0; i < layouts.Count; i++)
            {
                if (layouts[i] is SameSizeAs || layouts[i] is SameHeightAs || layouts[i] is SameWidthAs)
                {
                    if (layouts[i].What.Equals(baseObject))
                    {
                        result.Add(layouts[i]);
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the first layout, regular ones before tail ones, whose What is this object and that
    /// is not Top, Bottom or a size-matching layout. In other words, a layout whose OffsetX moves
    /// the object horizontally.
    /// </summary>
    private Layout getLayoutForXOffset(BaseObject baseObject)
    {
        var parent = baseObject.Parent;
        var layouts = parent.getLayouts(true);

        for (int i = 0; i < layouts.Count; i++)
        {
            if (layouts[i] is Bottom ||
                layouts[i] is Top ||
                layouts[i] is SameSizeAs ||
                layouts[i] is SameHeightAs ||
                layouts[i] is SameWidthAs)
                continue;
            if (layouts[i].What.Equals(baseObject))
            {
                return layouts[i];
            }
        }

        // Tail layouts are only searched when no regular layout matched.
        layouts = parent.getTailLayouts(true);
        for (int i = 0; i < layouts.Count; i++)
        {
            if (layouts[i] is Bottom ||
                layouts[i] is Top ||
                layouts[i] is SameSizeAs ||
                layouts[i] is SameHeightAs ||
                layouts[i] is SameWidthAs)
                continue;
            if (layouts[i].What.Equals(baseObject))
            {
                return layouts[i];
            }
        }

        return null;
    }


    /// <summary>
    /// Same search as getLayoutForXOffset, but Left and Right are skipped instead, so the result is
    /// a layout whose OffsetY moves the object vertically.
    /// </summary>
    private Layout getLayoutForYOffset(BaseObject baseObject)
    {
        var parent = baseObject.Parent;
        var layouts = parent.getLayouts(true);

        for (int i = 0; i < layouts.Count; i++)
        {
            if ((layouts[i] is Right ||
                 layouts[i] is Left ||
                 layouts[i] is SameSizeAs ||
                 layouts[i] is SameHeightAs ||
                 layouts[i] is SameWidthAs))
                continue;
            if (layouts[i].What.Equals(baseObject))
            {
                return layouts[i];
            }
        }

        layouts = parent.getTailLayouts(true);
        for (int i = 0; i < layouts.Count; i++)
        {
            if (layouts[i] is Right ||
                layouts[i] is Left ||
                layouts[i] is SameSizeAs ||
                layouts[i] is SameHeightAs ||
                layouts[i] is SameWidthAs)
                continue;
            if (layouts[i].What.Equals(baseObject))
            {
                return layouts[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Takes the root object's name as the key for its JSON file. When no path is found, it logs
    /// the error and returns without writing.
    /// </summary>
    private static void serializeObjectProperty(BaseObject baseObject)
    {
        var path = baseObject.getName();
        var fullPath = AnimatorExporter.GetEmptyPath(path.String);
        if (string.IsNullOrEmpty(fullPath))
        {
            GameContext.GetLogger(LogLevel.error)?.Log("red", "Путь к МА: " + path + " не найден");
            return;
        }
        var json = JsonSerializer.create(fullPath, false);
        // Only the first entry of "objects" is updated.
        var jsonObject = json.getJsonSerializerArray("objects").getItem(0);
        if (jsonObject == null)
        {
            GameContext.GetLogger(LogLevel.error)?.Log("red", "item = null");
            return; 
        }
        // The root must be a MeshAnimator; otherwise the cast throws InvalidCastException.
        var spriteAnimator = (MeshAnimator)baseObject;
        spriteAnimator.serializeLayouts(jsonObject);
        serializeParts(spriteAnimator, jsonObject.getJsonSerializerArray("parts"));
        // The whole document is written back as UTF-8, and the animator is then reloaded from that
        // file under the same name so the registry matches what was saved.
        var fw = new TextFileWriter(fullPath, Encoding.UTF8);
        fw.WriteAll(json.serialize());
        AnimatorRegistry.reloadAddObjectJsonFromFile(path);
    }

    /// <summary>
    /// Overwrites each JSON part entry with the state of the animator's part at the same index, so
    /// both lists must be in the same order and the animator must have at least as many parts as
    /// the JSON.
    /// </summary>
    private static void serializeParts(MeshAnimator animator, JsonSerializer.Array parts)
    {
        var list = animator.getParts();

        for (int i = 0; i < parts.size(); i++)
        {
            var jsonObject = parts.getItem(i);
            var sprite = list[i].mySequencePart;
            jsonObject.add("partName", list[i].mySequenceName);
            // MeshAnimator parts are saved under their mesh's name; other parts are saved under
            // their object name.
            if (sprite is MeshAnimator mA)
            {
                jsonObject.add("name", mA.getMesh().name);
            }
            else
            {
                jsonObject.add("name", sprite.getName());
            }

            // Flags and the part type are written only when they differ from the defaults.
            if (sprite.IgnoredChildForResize)
            {
                jsonObject.add("IgnoredChildForResize", true);
            }

            if (sprite.PartType != PartTypeEnum.normal)
            {
                jsonObject.add("partType", sprite.PartType);
            }

            // An exact type check: subclasses of MeshAnimator record their full type name and add
            // their own fields, while plain MeshAnimator parts do not.
            var type = sprite.GetType();
            if (type != typeof(MeshAnimator))
            {
                jsonObject.add("class", type.ToString());
                sprite.serialize(jsonObject);
            }

            var alignmentHolder = sprite.getAlignmentHolder();
            var calcW = alignmentHolder.getWidthCalcVar();
            var calcH = alignmentHolder.getHeightCalcVar();

            // A min of exactly 0.0001 is not written; a max is written whenever one is set.
            if (calcW.hasMinValue() && !NIMathUtils.equal(calcW.getMinValue(), 0.0001f))
            {
                jsonObject.add("minWidth", calcW.getMinValue());
            }

            if (calcH.hasMinValue() && !NIMathUtils.equal(calcH.getMinValue(), 0.0001f))
            {
                jsonObject.add("minHeight", calcH.getMinValue());
            }

            if (calcW.hasMaxValue())
            {
                jsonObject.add("maxWidth", calcW.getMaxValue());
            }

            if (calcH.hasMaxValue())
            {
                jsonObject.add("maxHeight", calcH.getMaxValue());
            }
            
            // These keys are stripped from every part entry, so nested layouts, parts and old
            // children are not kept in the saved part.
            jsonObject.remove("layouts");
            jsonObject.remove("tailLayouts");
            jsonObject.remove("parts");
            jsonObject.remove("oldChildren");
        }
    }
}
