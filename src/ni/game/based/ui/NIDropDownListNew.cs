/*
 * Shows a selectable list of strings behind a main button. A click on that button opens or closes
 * a fixed set of item buttons, and choosing one stores its index and writes its text on the main
 * button. onObjectCreated finds the child objects and builds the item buttons, initialize supplies
 * the items, and setupDropdownList copies items onto the buttons starting at
 * myFirstVisibleItemIndex. The selection can also move through the mouse wheel over the main
 * button or through nextItem and prevItem, which stop at the ends of the list. Opening, closing
 * and selecting each report through an optional delegate.
 */
using System.Collections.Generic;
using App.Processing;
using Collections;

namespace ni.game.based.ui
{
    public class NIDropDownListNew : ni.animation.mesh.MeshAnimator
    {
        // Buttons in the drop-down list.
        protected readonly List<ni.ui.controls.ButtonControl> myDropdownListButtons = new List<ni.ui.controls.ButtonControl>();

        // The main button that opens the drop-down list.
        private ni.ui.controls.ButtonControl myButton;

        // Text of the button.
        private ni.game.based.text.TextObjectTMP myButtonText;

        /// <summary>
        /// Given the item container and the scroll mask through initScroll in onObjectCreated; no
        /// other code here touches it.
        /// </summary>
        private ni.ui.controls.scroll.SliderControlNew mySliderButton;

        // All drop-down list items.
        protected List<ni.utils.str.Str> myAllItems;

        // Index of the selected item.
        protected int mySelectedItemIndex;

        // Index of the first visible item.
        protected int myFirstVisibleItemIndex;

        // Number of visible items at the same time.
        private int myVisibleItemCount;

        // Should the drop-down list be hidden when the item is selected.
        private bool myIsHideList;

        /// <summary>
        /// The main button's click handler reads whether this is active to decide between opening
        /// and closing, so its active state also serves as the open flag.
        /// </summary>
        private ni.animation.mesh.MeshAnimator myScrollContainer;

        /// <summary>
        /// Called after showList(true) has activated and filled the list.
        /// </summary>
        private ActionHandler myListOpenedDelegate;

        /// <summary>
        /// Called by showList(false) after hiding, whether or not the list was open.
        /// </summary>
        private ActionHandler myListClosedDelegate;

        /// <summary>
        /// Fired after a selection made by clicking an item, by nextItem or prevItem, or by the
        /// wheel; setSelectedItem and setSelectedItemIndex do not fire it.
        /// </summary>
        private ActionHandler mySelectItemDelegate;

        /// <summary>
        /// Called by setupDropdownList for each slot that shows an item, after the slot's text is
        /// set.
        /// </summary>
        private OnSetupItemButtonDelegate mySetupItemButtonDelegate;

        /// <summary>
        /// Children are found by name, so the object must contain "button" with a "text" child, and
        /// "scrollContainer" holding "itemContainer", "ScrollButton" and "ScrollMask".
        /// </summary>
        public override void onObjectCreated()
        {
            base.onObjectCreated();
            myButton = this.findChildByNameAndTypeDeep<ni.ui.controls.ButtonControl>("button");
            myButtonText = myButton.findChildByNameAndTypeDeep<ni.game.based.text.TextObjectTMP>("text");

            myButton.setOnMouseWheelDelegate(this.onWheel);

            // The handler reads myScrollContainer, which is only assigned below; this works
            // because the handler runs on a later click, not during setup.
            myButton.addBubbleListener(ni.ui.EventDispatcher._leftClickEvent, (btn) =>
            {
                if (!myScrollContainer.isActive()) showList(true);
                else showList(false);
            });

            myScrollContainer = this.findChildByNameAndTypeDeep<ni.animation.mesh.MeshAnimator>("scrollContainer");
            // The list starts closed.
            myScrollContainer.setActive(false);

            ni.ui.ButtonControlItemContainer itemContainer =
                myScrollContainer.findChildByNameAndTypeDeep<ni.ui.ButtonControlItemContainer>("itemContainer");
            // initButtons reads myVisibleItemCount, so unSerializeExtra must have set it before
            // this runs; at the field's default of 0 no item buttons are made.
            this.initButtons(itemContainer);

            mySliderButton = myScrollContainer.findChildByNameAndTypeDeep<ni.ui.controls.scroll.SliderControlNew>("ScrollButton");

            ni.animation.mesh.MeshAnimator scrollMask =
                myScrollContainer.findChildByNameAndTypeDeep<ni.animation.mesh.MeshAnimator>("ScrollMask");
            ni.animation.mesh.MeshAnimator scrollBack =
                myScrollContainer.findChildByNameAndTypeDeep<ni.animation.mesh.MeshAnimator>("ScrollBack");

            mySliderButton.initScroll(itemContainer, scrollMask);
        }

        private void initButtons(ni.ui.ButtonControlItemContainer container)
        {
            for (int i = 0; i < myVisibleItemCount; ++i)
            {
                ni.ui.controls.ButtonControl button = container.addItem();
                button.myBlockRepeatedClick = false;
                // Captured per button so each handler knows its own slot: the first button gets 0,
                // the second 1, and so on.
                int index = myDropdownListButtons.Count;
                myDropdownListButtons.Add(button);
                button.addBubbleListener(ni.ui.EventDispatcher._leftClickEvent, (btn) =>
                {
                    // Slot plus first visible index gives the item index, so with
                    // myFirstVisibleItemIndex at 0, slot 2 selects item 2.
                    this.setSelectedItemIndex(myFirstVisibleItemIndex + index);
                    if (myIsHideList)
                    {
                        this.showList(false);
                    }
                    else
                    {
                        // While the list stays open, the refresh moves the disabled state to the
                        // newly selected item's button.
                        this.setupDropdownList();
                    }

                    if (mySelectItemDelegate != null)
                        mySelectItemDelegate();
                });
            }

            this.layout();
        }

        /// <summary>
        /// A negative wheel value calls nextItem, which moves to a higher index. A positive value
        /// moves to a lower one, and zero does nothing.
        /// </summary>
        private void onWheel(float mouseWheel)
        {
            if (mouseWheel < 0) this.nextItem();
            else if (mouseWheel > 0) this.prevItem();
        }

        /// <summary>
        /// Shared by nextItem and prevItem. It stores the index, refreshes the buttons only if the
        /// list is open, then fires the select delegate.
        /// </summary>
        private void selectItem(int itemIndex)
        {
            this.setSelectedItemIndex(itemIndex);

            if (myScrollContainer.isActive())
                this.setupDropdownList();

            if (mySelectItemDelegate != null)
                mySelectItemDelegate();
        }

        public void nextItem()
        {
            // Also stops on an empty list, where Count - 1 is -1 and any index is at or above it.
            if (mySelectedItemIndex >= myAllItems.Count - 1)
                return;

            this.selectItem(mySelectedItemIndex + 1);
        }

        public void prevItem()
        {
            if (mySelectedItemIndex <= 0)
                return;

            this.selectItem(mySelectedItemIndex - 1);
        }

        public void setButtonText(string text)
        {
            myButtonText.setTextAsIs(text);
        }

        public ni.utils.str.Str getSelectedItem()
        {
            // Returns Str.Empty for an empty list instead of indexing it.
            if (myAllItems.Count > 0) return myAllItems[mySelectedItemIndex];
            return ni.utils.str.Str.Empty;
        }

        public void setSelectedItem(ni.utils.str.Str item)
        {
            int index = myAllItems.IndexOf(item);
            // An item that is not in the list is ignored and the current selection is kept.
            if (index > -1) this.setSelectedItemIndex(index);
        }

        public int getSelectedItemIndex()
        {
            return mySelectedItemIndex;
        }

        /// <summary>
        /// The index is not checked, so it must lie within myAllItems or the list indexer throws.
        /// This refreshes neither the open list nor the select delegate.
        /// </summary>
        public virtual void setSelectedItemIndex(int index)
        {
            mySelectedItemIndex = index;
            myButtonText.setText(myAllItems[mySelectedItemIndex].String, "");
        }

        public ni.utils.str.Str getItem(int index)
        {
            // index is a slot number, not an item index; it is offset by myFirstVisibleItemIndex.
            return myAllItems[myFirstVisibleItemIndex + index];
        }

        public void initialize(ItemList<ni.utils.str.Str> allItems, int selectedItemIndex = 0)
        {
            // Copies the items into a new list, so later edits to the ItemList do not reach the
            // drop-down.
            this.initialize(allItems.copyTo(new List<ni.utils.str.Str>()), selectedItemIndex);
        }

        public void initialize(List<string> allItems, int selectedItemIndex = 0)
        {
            List<ni.utils.str.Str> fullItems = new List<ni.utils.str.Str>();
            for (int i = 0, limit = allItems.Count; i < limit; ++i)
            {
                // Each string is wrapped as a Str, and this new list is the one kept, not the
                // caller's.
                fullItems.Add(ni.utils.str.Str.create(allItems[i]));
            }

            this.initialize(fullItems, selectedItemIndex);
        }

        /// <summary>
        /// Keeps the caller's list itself, so later edits to it appear on the next refresh.
        /// selectedItemIndex sets the stored selection and the button text, and an out-of-range
        /// value leaves both untouched.
        /// </summary>
        public virtual void initialize(List<ni.utils.str.Str> allItems, int selectedItemIndex = 0)
        {
            myAllItems = allItems;
            if (myAllItems.Count > selectedItemIndex)
                mySelectedItemIndex = selectedItemIndex;
            // Before onObjectCreated has made the buttons, this refresh changes nothing and
            // myButtonText is still null, which the check below allows for.
            this.setupDropdownList();

            if (myButtonText != null && myAllItems.Count > selectedItemIndex)
                myButtonText.setTextAsIs(myAllItems[selectedItemIndex].String);
        }

        public void setOnSelectItemDelegate(ActionHandler selectItemDelegate)
        {
            mySelectItemDelegate = selectItemDelegate;
        }

        public void showList(bool isVisible)
        {
            if (isVisible)
            {
                myScrollContainer.setActive(true);
                // Opening always shows the list from its first item.
                myFirstVisibleItemIndex = 0;
                this.setupDropdownList();

                if (myListOpenedDelegate != null)
                    myListOpenedDelegate();
            }
            else
            {
                myScrollContainer.setActive(false);
                if (myListClosedDelegate != null)
                    myListClosedDelegate();
            }
        }

        public override void serializeExtra(ni.serialization.JsonSerializer serializer)
        {
            base.serializeExtra(serializer);
            serializer.add("visibleItemCount", myVisibleItemCount);
            serializer.add("isHideList", myIsHideList);
        }

        public override void unSerializeExtra(ni.serialization.JsonSerializer serializer)
        {
            base.unSerializeExtra(serializer);
            // Defaults are five visible slots and a list that hides after an item is clicked.
            myVisibleItemCount = serializer.getInt("visibleItemCount", 5);
            myIsHideList = serializer.getBool("isHideList", true);
        }

        public void setOnSetupItemButtonDelegate(OnSetupItemButtonDelegate setupItemButtonDelegate)
        {
            mySetupItemButtonDelegate = setupItemButtonDelegate;
        }

        public void setListOpenedDelegate(ActionHandler listOpenedDelegate)
        {
            myListOpenedDelegate = listOpenedDelegate;
        }

        public void setListClosedDelegate(ActionHandler listClosedDelegate)
        {
            myListClosedDelegate = listClosedDelegate;
        }

        public delegate void OnSetupItemButtonDelegate(int index, ni.ui.controls.ButtonControl button);

        /// <summary>
        /// Runs on every open, on initialize, and after a selection while the list is open.
        /// </summary>
        protected virtual void setupDropdownList()
        {
            if (myAllItems == null)
                return;

            for (int i = 0; i < myDropdownListButtons.Count; ++i)
            {
                // Disables the button showing the current selection; with selected 3 and first
                // visible 0 that is slot 3. If the selection lies outside the visible range, no
                // button matches.
                if (i == mySelectedItemIndex - myFirstVisibleItemIndex)
                    myDropdownListButtons[i].setButtonEnabled(false, true);
                else
                    myDropdownListButtons[i].setButtonEnabled(true, true);

                // Slots past the last item hide their parent and skip the text and the delegate;
                // with 3 items and 5 slots, slots 3 and 4 are hidden. Their enable state was
                // already set above.
                if (myFirstVisibleItemIndex + i >= myAllItems.Count)
                {
                    myDropdownListButtons[i].Parent.setActive(false);
                    continue;
                }

                myDropdownListButtons[i].setTextAsIs("text", this.getItem(i).String);
                myDropdownListButtons[i].Parent.setActive(true);

                if (mySetupItemButtonDelegate != null)
                {
                    // Passes the slot number i, not the item index.
                    mySetupItemButtonDelegate(i, myDropdownListButtons[i]);
                }
            }
        }
    }
}
