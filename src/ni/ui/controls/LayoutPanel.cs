/*
 * Base for panels that carry a close button in the top-right corner and chain added items one
 * after another. Each add method creates an item or takes one in, parents it at z -0.0001 and
 * gives it a layout. The first item goes to the panel's left-top corner, shifted by the first-item
 * offset. Each later item is anchored to the previous one: below it in vertical mode, to its right
 * otherwise. Orientation and offsets are read when an item is added, so subclasses set them before
 * adding items.
 */
using System.Collections.Generic;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.ui.alignment;
using ni.utils.str;
using UnityEngine;

namespace ni.ui.controls
{
    
public abstract class LayoutPanel : NIContainer
{   
    /// <summary>
    /// addCloseButton runs during creation, so an override of it changes or removes the close
    /// button for the whole panel type. The panel's own collider is registered for hover only after
    /// the base setup has run.
    /// </summary>
    public override void onObjectCreated()
    {
        base.onObjectCreated();

        addCloseButton();
        
        DispatchChildren = true;
        registerHoverCollider(getCollider());
    }
    
    /// <summary>
    /// Items in the order they were added; only the add methods append here, and the last entry is
    /// the anchor for the next item's layout.
    /// </summary>
    private readonly List<NIContainer> myItems = new List<NIContainer>();

    public IReadOnlyList<NIContainer> getItems()
    {
        return myItems;
    }
    
    /// <summary>
    /// Copied into each layout object when an item is added, so changing them later affects only
    /// items added afterwards. The defaults give a horizontal row with zero offsets.
    /// </summary>
    bool myIsVertical;
    float myOffsetX, myOffsetY;
    float myFirstItemOffsetX, myFirstItemOffsetY;

    protected void setAsVertical()
    {
        myIsVertical = true;
    }
    
    protected void setItemOffset(float xOffset, float yOffset)
    {
        myOffsetX = xOffset;
        myOffsetY = yOffset;
    }
    
    protected void setFirstItemOffset(float xOffset, float yOffset)
    {
        myFirstItemOffsetX = xOffset;
        myFirstItemOffsetY = yOffset;
    }

    /// <summary>
    /// The background is left out of the panel's size calculation and is instead sized and centred
    /// on the panel through tail layouts, so it does not feed the size it is stretched to.
    /// </summary>
    protected void addBack(MeshAnimator back)
    {
        addChild(back, new Vector3(0,0,+0.1f), false);
        back.IgnoredChildForResize = true;
        addTailLayout(new SameSizeAs(back, this));
        addTailLayout(new CenterLayout(back, this, Anchor.CENTER));
    }

    /// <summary>
    /// Pressing the button destroys the whole panel. It is left out of resizing and pinned to the
    /// right-top corner by a tail layout rather than joining myItems, so it never becomes an anchor
    /// for items.
    /// </summary>
    protected virtual void addCloseButton()
    {
        var closeButton = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rsmallbtn12"), false);
        
        closeButton.addListener(btn =>
        {
            destroy();
        });
        
        closeButton.initialize();
        addChild(closeButton, new Vector3(0,0,-0.001f), false);
        closeButton.IgnoredChildForResize = true;
        addTailLayout(new RightTopLayout(closeButton, this, Anchor.RIGHT_TOP));
    }

    /// <summary>
    /// Returns only the control; the ButtonItem wrapper is still added and recorded in myItems.
    /// </summary>
    public ButtonControl addButtonItem(Str buttonFont, string text, float width, float height, ButtonBaseControl.onButtonPressed listener)
    {
        ButtonControl buttonControl;
        addButtonItem(buttonFont, text, width, height, listener, out buttonControl);
        return buttonControl;
    }
        
        /// <summary>
        /// For a vertical panel with first-item offset (a, b) and item offset (c, d), the first
        /// button is laid out from the panel's left-top with (a, b), and the second against the
        /// first item's left-bottom with (c, d). In a horizontal panel the second goes against the
        /// first item's right-top instead. The item is appended only after its layout is made, so
        /// Count - 1 still indexes its predecessor.
        /// </summary>
        public ButtonItem addButtonItem(Str buttonFont, string text, float width, float height, ButtonBaseControl.onButtonPressed listener, out ButtonControl buttonControl)
    {
        var buttonItem = ButtonItemClass.build(buttonFont, text, width, height, listener, out buttonControl);
        addChild(buttonItem, new Vector3(0,0,-0.0001f), false);
        buttonItem.setCalcVars(this);
        if (myItems.Count == 0)
        {
            addLayout(new LeftTopLayout(buttonItem, this, Anchor.LEFT_TOP, myFirstItemOffsetX, myFirstItemOffsetY));
        }
        else if (myIsVertical)
        {
            addLayout(new LeftBottomLayout(buttonItem, myItems[myItems.Count - 1], Anchor.LEFT_TOP, myOffsetX, myOffsetY));
        }
        else
        {
            addLayout(new RightTopLayout(buttonItem, myItems[myItems.Count - 1], Anchor.LEFT_TOP, myOffsetX, myOffsetY));
        }

        myItems.Add(buttonItem);
        return buttonItem;
    }
        
        /// <summary>
        /// Same placement chain as addButtonItem; textObject is handed back from
        /// TextItemClass.build.
        /// </summary>
        public TextItem addTextItem(Str fontStyle, string text, float width, float height, out ni.game.based.text.TextObjectTMP textObject)
        {
            var textItem = TextItemClass.build(fontStyle, text, width, height, out textObject);
            addChild(textItem, new Vector3(0,0,-0.0001f), false);
            textItem.setCalcVars(this);
            
            if (myItems.Count == 0)
            {
                addLayout(new LeftTopLayout(textItem, this, Anchor.LEFT_TOP, myFirstItemOffsetX, myFirstItemOffsetY));
            }
            else if (myIsVertical)
            {
                addLayout(new LeftBottomLayout(textItem, myItems[myItems.Count - 1], Anchor.LEFT_TOP, myOffsetX, myOffsetY));
            }
            else
            {
                addLayout(new RightTopLayout(textItem, myItems[myItems.Count-1], Anchor.LEFT_TOP, myOffsetX, myOffsetY));
            }

            myItems.Add(textItem);
            return textItem;
        }

        
        /// <summary>
        /// Returns only the checkbox control, discarding the CheckboxItem.
        /// </summary>
        public CheckboxControl addCheckboxItem(Str fontStyle, string text, float width, float height, bool isChecked, ButtonBaseControl.onButtonPressed listener)
        {
            CheckboxControl checkboxControl;
            addCheckboxItem(fontStyle, text, width, height, isChecked, listener, out checkboxControl);
            return checkboxControl;
        }
        
        /// <summary>
        /// isChecked sets the initial state through CheckboxItemClass.build; placement follows the
        /// same chain.
        /// </summary>
        public CheckboxItem addCheckboxItem(Str fontStyle, string text, float width, float height, bool isChecked, ButtonBaseControl.onButtonPressed listener, out CheckboxControl checkboxControl)
        {
            var checkboxItem = CheckboxItemClass.build(fontStyle, text, width, height, isChecked, listener, out checkboxControl);
            addChild(checkboxItem, new Vector3(0,0,-0.0001f), false);
            checkboxItem.setCalcVars(this);
            
            if (myItems.Count == 0)
            {
                addLayout(new LeftTopLayout(checkboxItem, this, Anchor.LEFT_TOP, myFirstItemOffsetX, myFirstItemOffsetY));
            }
            else if (myIsVertical)
            {
                addLayout(new LeftBottomLayout(checkboxItem, myItems[myItems.Count - 1], Anchor.LEFT_TOP, myOffsetX, myOffsetY));
            }
            else
            {
                addLayout(new RightTopLayout(checkboxItem, myItems[myItems.Count-1], Anchor.LEFT_TOP, myOffsetX, myOffsetY));
            }

            myItems.Add(checkboxItem);
            return checkboxItem;
        }

        
        /// <summary>
        /// Takes a container the caller has already built. NeedRepack is cleared before the
        /// container is parented, and it then joins the same placement chain.
        /// </summary>
        public NIContainer addContainerItem(NIContainer item)
        {
            item.NeedRepack = false;
            addChild(item, new Vector3(0,0,-0.0001f), false);
            item.setCalcVars(this);

            if (myItems.Count == 0)
            {
                addLayout(new LeftTopLayout(item, this, Anchor.LEFT_TOP, myFirstItemOffsetX, myFirstItemOffsetY));
            }
            else if (myIsVertical)
            {
                addLayout(new LeftBottomLayout(item, myItems[myItems.Count - 1], Anchor.LEFT_TOP, myOffsetX, myOffsetY));
            }
            else
            {
                addLayout(new RightTopLayout(item, myItems[myItems.Count-1], Anchor.LEFT_TOP, myOffsetX, myOffsetY));
            }
            
            myItems.Add(item);
            return item;
        }
    }
}
