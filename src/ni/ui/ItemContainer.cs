/*
 * Arranges a list of same-typed child objects in a grid by chaining one layout per item. The first
 * item is pinned to the container's left-top corner, and each later item is anchored either to the
 * previous item or, when a row or column of MaxItemsInColumn is full, to the item that many places
 * back. myItems keeps the order, and myLayoutsMap records which layout positions each item, so
 * inserting, removing and sorting can re-point or rebuild those layouts. Items are cloned from the
 * template named by ItemName. Containers are created through build or clone, and both call
 * construct, which sets the settings before onObjectCreated finishes creation.
 */
using System;
using System.Collections.Generic;
using App.Coloring;
using Collections;
using Events;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.serialization;
using ni.ui.alignment;
using ni.ui.controls;
using ni.ui.window.tasks;
using ni.ui.windows.notification;
using ni.utils.math;
using ni.utils.str;

namespace ni.ui {
    /**
 * Contains items on same type.
 * Item is object, which will fit to size of its container.
 * How it works:
 * If you want to resize container, first you must resize at least one item in it,
 * all other items will be resized due to containment
 * @param itemName - name of template item, from which all other will be cloned
 * @param isHorizontal - determines whether items will be arranged horizontally or vertically
 * @param MaxItemsInColumn - determines if there is a max count of items in a horizontal row,
 */

    public class ItemContainer<T> : NIContainer where T : BaseObject {
        /// <summary>
        /// Display order of the items; a layout's target is always an earlier item in this list, or
        /// the container itself for the first item.
        /// </summary>
        protected readonly List<T> myItems = new List<T>();
        /// <summary>
        /// Maps each item to the layout that positions it, so removeItem can hand that layout over
        /// to the next item.
        /// </summary>
        protected readonly KeyedRegistry<T, Layout> myLayoutsMap = new KeyedRegistry<T, Layout>(false, "");
        /// <summary>
        /// Set only by the deserializer, which adds this many items; addItem and removeItem leave
        /// it unchanged, so serialize writes back the loaded count.
        /// </summary>
        protected int myItemsCount ;
        /// <summary>
        /// Zero means no wrapping; otherwise every item whose index is a multiple of this value
        /// starts a new row (horizontal) or a new column (vertical).
        /// </summary>
        protected int myMaxItemsInColumn;

        // ReSharper disable once InconsistentNaming
        private Str myItemName;

        /// <summary>
        /// True places items left to right and wraps rows downward; false stacks them top to bottom
        /// and wraps columns to the right. The deserializer defaults it to true.
        /// </summary>
        protected bool isHorizontal;
        protected float myXOffsetBetweenElements;
        protected float myYOffsetBetweenElements;

        public bool IsHorizontal {
            get => isHorizontal;
            set => isHorizontal = value;
        }

        public Str ItemName {
            get => myItemName;
            set => myItemName = value;
        }

        public float XOffsetBetweenElements {
            get => myXOffsetBetweenElements;
            set => myXOffsetBetweenElements = value;
        }

        public float YOffsetBetweenElements {
            get => myYOffsetBetweenElements;
            set => myYOffsetBetweenElements = value;
        }

        public int MaxItemsInColumn {
            get => myMaxItemsInColumn;
            set => myMaxItemsInColumn = value;
        }

        /// <summary>
        /// All settings are read before the loop, so each addItem clones the right template with
        /// the right offsets and wrap count.
        /// </summary>
        protected override void _unSerializeImpl(JsonSerializer serializer) {
            base._unSerializeImpl(serializer);

            myItemsCount = serializer.getInt("itemsCount");
            MaxItemsInColumn = serializer.getInt("maxItemsInColumn");
            myItemName = serializer.getStr("item");
            isHorizontal = serializer.getBool("horizontal", true);
            myXOffsetBetweenElements = serializer.getFloat("xOffsetBetweenElements");
            myYOffsetBetweenElements = serializer.getFloat("yOffsetBetweenElements");

            // Items are appended in order, so the layout chain is the same as the one built by
            // repeated addItem calls.
            for (int i = 0; i < myItemsCount; i++) {
                addItem();
            }
        }

        public override void serialize(JsonSerializer serializer) {
            base.serialize(serializer);

            serializer.add("itemsCount", myItemsCount);
            serializer.add("item", ItemName);
            serializer.add("horizontal", isHorizontal);
            serializer.add("maxItemsInColumn", myMaxItemsInColumn);
            // optional
            if (NIMathUtils.notZero(myXOffsetBetweenElements))
                serializer.add("xOffsetBetweenElements", myXOffsetBetweenElements);
            if (NIMathUtils.notZero(myYOffsetBetweenElements))
                serializer.add("yOffsetBetweenElements", myYOffsetBetweenElements);
        }

        /// <summary>
        /// Clones the template named by ItemName and appends it using the container's own offsets.
        /// </summary>
        public T addItem() {
            T item = AnimatorRegistry.createFromJson<T>(ItemName);
            insertItem(item, myXOffsetBetweenElements, myYOffsetBetweenElements);

            return item;
        }

        /// <summary>
        /// The first item always sits at the container's left-top corner, with no offset.
        /// </summary>
        protected Layout getLayoutToFirstItem(T item)
        {
            return new LeftTopLayout(item, this, Anchor.LEFT_TOP, 0, 0);
        }

        /// <summary>
        /// Must be called before the new item is appended, because myItems.Count is then the new
        /// item's index. Example, horizontal with MaxItemsInColumn 3: indices 1 and 2 go right of
        /// the previous item; index 3 (3 % 3 == 0) goes below item 0 (3 - 3); index 4 goes right of
        /// item 3. In vertical mode the two cases swap directions.
        /// </summary>
        protected Layout getSecondLayout(T item, float offsetX = 0, float offsetY = 0)
        {
            Layout layout;
            if (isHorizontal)
            {
                if (MaxItemsInColumn != 0 && myItems.Count % MaxItemsInColumn == 0)
                    layout = new LeftBottomLayout(item, myItems[myItems.Count - MaxItemsInColumn], Anchor.LEFT_TOP, 0, offsetY);
                else
                    layout = new RightTopLayout(item, myItems[myItems.Count - 1], Anchor.LEFT_TOP, offsetX, 0);
            }
            else
            {
                if (MaxItemsInColumn != 0 && myItems.Count % MaxItemsInColumn == 0)
                    layout = new RightTopLayout(item, myItems[myItems.Count - MaxItemsInColumn], Anchor.LEFT_TOP, offsetX, 0);
                else
                    layout = new LeftBottomLayout(item, myItems[myItems.Count - 1], Anchor.LEFT_TOP, 0, offsetY);
            }
            return layout;
        }
        

        public void insertItem(T item, float offsetX = 0, float offsetY = 0)
        {
            addChild(item, 2 * defaultChildPosition);
            // The layout is chosen while Count still excludes the new item, so the Count check
            // tells whether this is the first item.
            var firstLayout = myItems.Count == 0 
                                    ? getLayoutToFirstItem(item) 
                                    : getSecondLayout(item, offsetX, offsetY);

            addLayout(firstLayout);
            myLayoutsMap.Put(item, firstLayout);
            myItems.Add(item);
        }

        /// <summary>
        /// The new item takes over the old item's layout and so moves into its place. The old item
        /// gets a new layout that puts it right of, or below, the new item. Items after it stay
        /// anchored to the old item, so they shift along with it. Wrapping by MaxItemsInColumn is
        /// not applied to this new layout.
        /// </summary>
        public void insertItemByIndex(int index, T item)
        {
            addChild(item, 2 * defaultChildPosition);
          

            if (myItems.Count == 0)
            {
                var firstLayout = getLayoutToFirstItem(item);
                addLayout(firstLayout);
                myLayoutsMap.Put(item, firstLayout);
                myItems.Add(item);
                return;
            }

            // An index past the end is clamped to the last item, so with 3 items an index of 5
            // becomes 2 and the item is placed before the last one instead of being appended.
            if (index > (myItems.Count - 1))
            {
                index = myItems.Count - 1;
            }
            
            var oldItem = myItems[index];
            Layout getNew()
            {
                Layout layout;
                if (isHorizontal)
                {
                    layout = new RightTopLayout(oldItem, item, Anchor.LEFT_TOP, myXOffsetBetweenElements);
                }
                else
                {
                    layout = new LeftBottomLayout(oldItem, item, Anchor.LEFT_TOP, 0, myYOffsetBetweenElements);
                }
                return layout;
            }

            // Re-targeting the existing layout rather than creating a new one keeps the anchor of
            // the slot unchanged.
            var layoutOld = myLayoutsMap.Get(oldItem);
            layoutOld.What = item;
            myLayoutsMap.Put(item, layoutOld);
            myItems.Insert(index, item);


            var newLayout = getNew();
            myLayoutsMap.Put(oldItem, newLayout);
            addLayout(newLayout);
        }

        /// <summary>
        /// Items after the removed one are chained to it, so its layout is handed to the next item,
        /// which moves into the freed slot. That item's own layout is then removed. An item with no
        /// layout is only destroyed, and only when asked.
        /// </summary>
        public void removeItem(T item, bool destroy) {
            var layout = myLayoutsMap.Get(item);
            if (layout != null) {
                int idx = myItems.IndexOf(item);
                // True when a next item exists. Example: with 4 items, removing index 1 gives item
                // 2 the layout of item 1.
                if (myItems.Count - 1 > idx) {
                    int newIdx = idx + 1;
                    var newBaseObject = myItems[newIdx];
                    var newLayout = myLayoutsMap.Get(newBaseObject);

                    layout.What = newBaseObject;
                    removeLayout(newLayout);
                    myLayoutsMap.Put(newBaseObject, layout);
                }
                else {
                    removeLayout(layout);
                }

                myLayoutsMap.Remove(item);
                // The destroy step below does not depend on whether the item had a layout.
                myItems.Remove(item);
            }

            if (destroy) {
                item.destroy();
            }
        }

        /// <summary>
        /// Returns the live list as a read-only view, so later inserts and removals show through.
        /// </summary>
        public IReadOnlyList<T> getItems() {
            return myItems;
        }

        /// <summary>
        /// Destroys every item, then empties both collections and the layouts together so none of
        /// them still refers to a destroyed item.
        /// </summary>
        public void clear() {
            for (int i = 0; i < myItems.Count; i++)
                myItems[i].destroy();
            myItems.Clear();
            myLayoutsMap.Clear();

            clearLayouts();
        }

        /// <summary>
        /// Uses the window width as the minimum width of every item.
        /// </summary>
        public void setSameWidthForItems() {
            setItemsMinWidth(getWindowWidth());
        }

        public void setItemsMinWidth(float width) {
            for (int i = 0; i < myItems.Count; i++) {
                // Only the minimum is set, so items can still grow wider than this.
                myItems[i].getAlignmentHolder().getWidthCalcVar().setMinValue(width);
            }
        }
    
    /// <summary>
    /// Copies only the template name, orientation and offsets; items and MaxItemsInColumn are not
    /// copied here. The clone is added to the origin's parent, so the origin must have a parent. A
    /// tail layout pins the clone's left-top corner to the origin.
    /// </summary>
    public static TContainer clone<TContainer>(TContainer origin) where TContainer : ItemContainer<T> {
        TContainer clone = startObjectCreation<TContainer>();
        construct(clone, origin.ItemName, origin.isHorizontal, origin.myXOffsetBetweenElements,
            origin.myYOffsetBetweenElements);

        BaseObject containerParent = origin.Parent;
        containerParent.addChild(clone, origin.TransformDataComponent.GetPosition());
        containerParent.addTailLayout(new LeftTopLayout(clone, origin));

      
        return clone;
    }

    /// <summary>
    /// Sets the settings before onObjectCreated, so creation finishes with them in place.
    /// </summary>
    private static void construct(ItemContainer<T> container, Str itemName, bool isHorizontal,
            float xOffsetBetweenElements = 0, float yOffsetBetweenElements = 0) {
          
            container.ItemName = itemName;
            container.IsHorizontal = isHorizontal;
            container.XOffsetBetweenElements = xOffsetBetweenElements;
            container.YOffsetBetweenElements = yOffsetBetweenElements;

            container.onObjectCreated();
        }

        public static TContainer build<TContainer>(Str itemName, bool isHorizontal,
            float xOffsetBetweenElements = 0, float yOffsetBetweenElements = 0) where TContainer : ItemContainer<T> {
            TContainer container = startObjectCreation<TContainer>();

            construct(container, itemName, isHorizontal, xOffsetBetweenElements, yOffsetBetweenElements);

            return container;
        }
    }

    /* Container of Mesh Animators */

    public class MeshAnimatorContainer : ItemContainer<MeshAnimator> {
    }

    /* Container with horizontal and vertical alignment
   * Contents icon image object and title text object */

    public class IconTextContainer : ItemContainer<IconTextControl> {
    }

    /* Container for icon, title and description with horizontal and vertical alignment */

    public class IconTextDescriptionContainer : ItemContainer<IconTextDescriptionControl> {
    }

    /** Container of LevelTaskView */

    public class LevelTaskViewContainer : ItemContainer<LevelTaskView> {
    }

    /** Container of SubTaskView */

    public class LevelSubTaskItemContainer : ItemContainer<SubTaskView> {
    }

    /* Container for tree's node view items */

    public class NodeViewItemContainer : ItemContainer<TreeNodeView> {
    }

    /* Container of CheckBox object */

    public class CheckBoxItemContainer : ItemContainer<CheckboxControl> {
    }

    /* Container of ButtonControl */

    public class ButtonControlItemContainer : ItemContainer<ButtonControl> {
    }

    /* Container of SmallTaskButton */

    public class SmallTaskButtonContainer : ItemContainer<SmallTaskButton> {

        /// <summary>
        /// Ordering comes entirely from Task.CompareTo on each button's control.
        /// </summary>
        private class SmallTaskButtonComparer : IComparer<SmallTaskButton> {
            /**
             * Will compare items based on compare logic in Task controller
             */
            public int Compare(SmallTaskButton x, SmallTaskButton y) {
                return x.Control.Task.CompareTo(y.Control.Task);
            }
        }

        /// <summary>
        /// The comparer holds no state, so one shared instance is enough.
        /// </summary>
        private static readonly SmallTaskButtonComparer comparer = new SmallTaskButtonComparer();

        /*
         * All the buttons will be placed in ascending or descending order based on Task.CompareTo implementation.
         * The maxItemsInColumn and offset for set how many items in one row and how much distance will be between them.
         */

        public void Sort() {
            // An empty list returns early, before myItems[0] is read.
            if (myItems.Count == 0) {
                return;
            }

            //remove all layouts including last binded layout
            clearLayouts();
            // The map is cleared along with the layouts, because every item is given a new layout
            // below.
            myLayoutsMap.Clear();

            // Sorts the list in place over the range from 0 to Count, so every item is included.
            QuickSorter.Sort(myItems, 0, myItems.Count, comparer);

            var item = myItems[0];
            var firstLayout = getLayoutToFirstItem(item);

            addLayout(firstLayout);
            myLayoutsMap.Put(item, firstLayout);

            // Rebuilds the chain with the same rule as getSecondLayout, using i as the index.
            // Example, vertical with MaxItemsInColumn 2: item 1 goes below item 0, item 2 goes
            // right of item 0, and item 3 goes below item 2.
            for (int i = 1; i < myItems.Count; i++)
            {
                var scrollItem = myItems[i];

                Layout layout;
                if (isHorizontal)
                {
                    if (MaxItemsInColumn != 0 && i % MaxItemsInColumn == 0)
                        layout = new LeftBottomLayout(scrollItem, myItems[i - MaxItemsInColumn], Anchor.LEFT_TOP, 0, YOffsetBetweenElements);
                    else
                        layout = new RightTopLayout(scrollItem, myItems[i - 1], Anchor.LEFT_TOP, XOffsetBetweenElements, 0);
                }
                else
                {
                    if (MaxItemsInColumn != 0 && i % MaxItemsInColumn == 0)
                        layout = new RightTopLayout(scrollItem, myItems[i - MaxItemsInColumn], Anchor.LEFT_TOP, XOffsetBetweenElements, 0);
                    else
                        layout = new LeftBottomLayout(scrollItem, myItems[i - 1], Anchor.LEFT_TOP, 0, YOffsetBetweenElements);
                }

                addLayout(layout);
                myLayoutsMap.Put(scrollItem, layout);
            }
        }
    }

    /* Container for NotificationWindow or message bar notification object */

    public class NotificationWindowContainer : ItemContainer<NotificationWindow> {
    }
}
