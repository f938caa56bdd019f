/*
 * Implements a drop-down list built from a window file. onObjectCreated loads the window named by
 * windowPath, finds its text, scroll, toggle and arrow buttons by name, and creates a fixed pool
 * of visibleItem row buttons. The full item list is kept apart from the rows, and
 * setupDropdownList maps row i to item firstVisible + i, labelling, hiding and highlighting each
 * row. The scrollbar and arrow buttons move the first visible index and the wheel over a row moves
 * the scrollbar, while the wheel over the toggle button and prevItem/nextItem move the selection.
 * Row clicks and wheel selections call the select delegate after setSelectedItemIndex.
 */
namespace ni.game.based.ui
{
    using App;
    using App.Processing;
    using Collections;
    using ni.animation;
    using ni.game.based.text;
    using ni.serialization;
    using ni.ui;
    using ni.ui.controls;
    using ni.ui.controls.scroll;
    using ni.utils.str;
    using System.Collections.Generic;
    using UnityEngine;

    public class NIDropDownList : BaseObject
    {
        /// <summary>
        /// Called for each row that shows an item, with the row index and its button, after the
        /// row's label is set.
        /// </summary>
        public delegate void OnSetupItemButtonDelegate(int index, ButtonControl button);

        protected Str myText = Str.Empty;
        /// <summary>
        /// Row buttons, created once in onObjectCreated; their count is visibleItem.
        /// </summary>
        protected readonly List<ButtonControl> myDropdownListButtons = new List<ButtonControl>();
        /// <summary>
        /// Full item list, kept by reference from initialize. It is null until then, and
        /// setupDropdownList does nothing while it is null.
        /// </summary>
        protected List<Str> myAllItems;
        /// <summary>
        /// -1 means nothing is selected; initialize resets to it.
        /// </summary>
        protected int mySelectedItemIndex = -1;
        protected int myFirstVisibleItemIndex = 0;
        /// <summary>
        /// Number of rows to build, read from visibleItem; 0 builds none.
        /// </summary>
        private int myVisibleItem;

        private Str myWindowPath;
        private UIWindowBaseObject myDropdownList;
        private TextObjectTMP myDropdownText;
        private NIScrollMesh myDropdownScroll;
        private ButtonControl myDropdownButtonUp;
        private ButtonControl myDropdownButtonDown;
        private ButtonControl myDropdownButton;
        private NIContainer myDropdownListContainer;
        /// <summary>
        /// When true, the toggle button closes an open list and picking a row closes it; when false
        /// the list stays open after a pick.
        /// </summary>
        private bool myIsHideList = true;

        private ActionHandler myListOpenedDelegate;
        private ActionHandler myListClosedDelegate;
        private ActionHandler mySelectItemDelegate;
        private OnSetupItemButtonDelegate mySetupItemButtonDelegate;

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            myDropdownList = GameContext.windowManager.createAsControl<UIWindowBaseObject>("dropdownList");
            myDropdownList.loadFromFile(myWindowPath);
            addChild(myDropdownList);

            myDropdownText = findChildByNameAndTypeDeep<TextObjectTMP>("DropdownText");

            myDropdownScroll = findChildByNameAndTypeDeep<NIScrollMesh>("DropdownScroll");
            if (myDropdownScroll != null)
            {
                myDropdownScroll.setPercentage(1f);

                myDropdownScroll.setChangeScrollDelegate(() =>
                {
                    // Percentage 1 is the top of the list and 0 the bottom. With 10 items, 4 rows
                    // and percentage 0.5, val = round(0.5 * 6) = 3. With fewer items than rows the
                    // factor is negative, and the clamp gives 0.
                    int val = (int)Mathf.Round((1f - myDropdownScroll.getPercentage()) * (myAllItems.Count - myDropdownListButtons.Count));
                    if (val >= myAllItems.Count)
                    {
                        val = myAllItems.Count - 1;
                    }
                    if (val < 0)
                    {
                        val = 0;
                    }
                    // Rows are rebuilt only when the offset actually changes.
                    if (myFirstVisibleItemIndex != val)
                    {
                        myFirstVisibleItemIndex = val;
                        setupDropdownList();
                    }
                });
            }

            myDropdownButton = findChildByNameAndTypeDeep<ButtonControl>("DropdownButton");
            if (myDropdownButton != null)
            {
                myDropdownButton.addListener(new ButtonControl.onButtonPressed((btn) =>
                {
                    // The toggle closes only when hiding is enabled and the list is showing.
                    // Otherwise each press reopens the list at the top and fires the opened
                    // delegate.
                    if (myIsHideList && myDropdownListContainer.isActiveDeeply())
                    {
                        showList(false);
                        if (myListClosedDelegate != null)
                        {
                            myListClosedDelegate();
                        }
                    }
                    else
                    {
                        showList(true);
                        if (myListOpenedDelegate != null)
                        {
                            myListOpenedDelegate();
                        }
                    }
                }));
                myDropdownButton.setOnMouseWheelDelegate(onWheel);
            }

            myDropdownButtonDown = findChildByNameAndTypeDeep<ButtonControl>("DropdownButtonDown");
            if (myDropdownButtonDown != null)
            {
                myDropdownButtonDown.addListener(new ButtonControl.onButtonPressed((btn) =>
                {
                    // Stops once the last item sits in the last row. The scrollbar is set to
                    // match: offset 3 out of 6 gives 1 - 3/6 = 0.5.
                    if (myFirstVisibleItemIndex < myAllItems.Count - myDropdownListButtons.Count)
                    {
                        myFirstVisibleItemIndex++;
                        float val = 1.0f - (float)myFirstVisibleItemIndex / (float)(myAllItems.Count - myDropdownListButtons.Count);
                        myDropdownScroll.setPercentage(val);
                        setupDropdownList();
                    }
                }));
            }

            myDropdownButtonUp = findChildByNameAndTypeDeep<ButtonControl>("DropdownButtonUp");
            if (myDropdownButtonUp != null)
            {
                myDropdownButtonUp.addListener(new ButtonControl.onButtonPressed((btn) =>
                {
                    if (myFirstVisibleItemIndex > 0)
                    {
                        myFirstVisibleItemIndex--;
                        float val = 1.0f - (float)myFirstVisibleItemIndex / (float)(myAllItems.Count - myDropdownListButtons.Count);
                        myDropdownScroll.setPercentage(val);
                        setupDropdownList();
                    }
                }));
            }

            myDropdownListContainer = findChildByNameAndTypeDeep<NIContainer>("DropdownListContainer");

            // The up button is required here, because the rows start at its Y position.
            var dropdownListTransform = myDropdownButtonUp.TransformDataComponent;
            var padding = new Vector2(-0.125f, dropdownListTransform.GetY());

            // Each row is a container holding a label named DropdownListText<i> and a 0.25-high
            // button. Each row is placed 0.25 below the previous one, with a slightly different z.
            for (int i = 0; i < myVisibleItem; i++)
            {
                var container = NIContainerClass.build("itemContainer");

                var itemButton = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rbtn2"));
                itemButton.myBlockRepeatedClick = false;
                itemButton.setWindowWidth(2.175f);
                itemButton.setWindowHeight(0.25f);
                itemButton.initialize();

                var textObj = TextObjectTMPClass.build("DropdownListText" + i.ToString(), string.Empty, Str.create("EditorFont"));

                container.addChild(textObj, new Vector3(0.2f, 0f, -0.001f), false);

                // index is the row slot, captured before Add. The clicked item is found from the
                // offset at click time, so row 1 with offset 3 selects item 4.
                var index = myDropdownListButtons.Count;
                itemButton.addListener(new ButtonControl.onButtonPressed((btn) =>
                {
                    setSelectedItemIndex(myFirstVisibleItemIndex + index);
                    if (myIsHideList)
                    {
                        showList(false);
                    } else
                    {
                        setupDropdownList();
                    }
                    if (mySelectItemDelegate != null)
                    {
                        mySelectItemDelegate();
                    }
                }));

                itemButton.setOnMouseWheelDelegate(new ValueCallback<float>( (mouseWheel) =>
                {
                    // The wheel does nothing when all items fit in the rows.
                    if (myAllItems.Count <= myDropdownListButtons.Count)
                    {
                        return;
                    }

                    // A wheel step moves the scrollbar by at least one row. With 10 items and 4
                    // rows, minDValue is 1/6, so a wheel value of 1 (0.1) is raised to about
                    // 0.167.
                    float dValue = mouseWheel / 10.0f;
                    float minDValue = 1.0f / (myAllItems.Count - myDropdownListButtons.Count);

                    if (mouseWheel > 0.0f)
                    {
                        if (dValue < minDValue)
                        {
                            dValue = minDValue;
                        }
                    }
                    else
                    {
                        if (dValue > -minDValue)
                        {
                            dValue = -minDValue;
                        }
                    }

                    // The new percentage starts from the current offset rather than the
                    // scrollbar's own value, then shifts by dValue.
                    float dataValueScroll = 1.0f - (float)myFirstVisibleItemIndex / (float)(myAllItems.Count - myDropdownListButtons.Count);
                    myDropdownScroll.setPercentage(dataValueScroll + dValue);
                }));

                container.addChild(itemButton);

                myDropdownListContainer.addChild(container, new Vector3(padding.x, padding.y - (0.25f * i), -0.1f - (0.0001f * i)), false);

                myDropdownListButtons.Add(itemButton);
            }

            // Turns off the scroll's own wheel handling, leaving wheel input to the row and
            // toggle-button delegates.
            if (myDropdownScroll != null)
            {
                if (myDropdownScroll.getWheelEnabled())
                {
                    myDropdownScroll.setWheelEnabled(false);
                }
            }

            // Starts hidden when hideList is true, shown otherwise.
            showList(!myIsHideList);
        }

        public void setButtonWidth(float width)
        {
            // Widths outside 1 to 2.3 fall back to 2.3: 0.5 and 3 both give 2.3, while 1.8 stays.
            myDropdownButton.setWindowWidth((width > 2.3f || width < 1f) ? 2.3f : width);
        }

        /// <summary>
        /// Moves the selection, not the scroll offset: a negative value selects the next item and a
        /// positive one the previous, stopping at the ends. With no selection (-1), a negative
        /// value selects item 0 and a positive one does nothing. The select delegate runs only when
        /// the selection changed.
        /// </summary>
        private void onWheel(float mouseWheel)
        {
            if ((mouseWheel < 0f) && (this.mySelectedItemIndex < (this.myAllItems.Count - 1)))
            {
                setSelectedItemIndex(mySelectedItemIndex + 1);

                if ((myDropdownListContainer != null) && myDropdownListContainer.isActiveDeeply())
                {
                    setupDropdownList();
                }
                if (mySelectItemDelegate != null)
                {
                    mySelectItemDelegate();
                }
            }
            else if ((mouseWheel > 0f) && (this.mySelectedItemIndex > 0))
            {
                setSelectedItemIndex(mySelectedItemIndex - 1);
                if ((myDropdownListContainer != null) && myDropdownListContainer.isActiveDeeply())
                {
                    setupDropdownList();
                }
                if (mySelectItemDelegate != null)
                {
                    mySelectItemDelegate();
                }
            }
        }

        /// <summary>
        /// prevItem sends +1, which moves the selection back; nextItem sends -1, which advances it.
        /// </summary>
        public void prevItem()
        {
            onWheel(1f);
        }

        public void nextItem()
        {
            onWheel(-1f);
        }

        public void setDropdownText(string text)
        {
            myDropdownText.setTextAsIs(text);
        }

        public Str getSelectedItem()
        {
            return myText;
        }

        /// <summary>
        /// Finds the first equal item. An item not in the list leaves the selection unchanged.
        /// </summary>
        public void setSelectedItem(Str item)
        {
            int index = myAllItems.IndexOf(item);
            if (index > -1)
            {
                setSelectedItemIndex(index);
            }
        }

        public int getSelectedItemIndex()
        {
            return mySelectedItemIndex;
        }

        /// <summary>
        /// index must lie within the item list, or the list indexer throws. The rows are not
        /// refreshed here.
        /// </summary>
        public virtual void setSelectedItemIndex(int index)
        {
            mySelectedItemIndex = index;
            myText = myAllItems[mySelectedItemIndex];
            myDropdownText.setTextAsIs(myText.String);
        }

        /// <summary>
        /// index is a row number, offset by the first visible item.
        /// </summary>
        public Str getItem(int index)
        {
            return myAllItems[myFirstVisibleItemIndex + index];
        }

        /// <summary>
        /// Both convenience overloads build a new List&lt;Str&gt; and hand it to the main
        /// initialize.
        /// </summary>
        public void initialize(ItemList<Str> allItems)
        {
            initialize(allItems.copyTo(new List<Str>()));
        }

        public void initialize(List<string> allItems)
        {
            List<Str> result = new List<Str>();
            for (int i=0;i<allItems.Count;i++)
            {
                result.Add(Str.create(allItems[i]));
            }
            initialize(result);
        }

        /// <summary>
        /// Keeps the given list itself, so later changes to it appear at the next refresh. Resets
        /// offset and selection, refreshes the rows and clears the shown text, without calling the
        /// select delegate.
        /// </summary>
        public virtual void initialize(List<Str> allItems)
        {
            myAllItems = allItems;
            myFirstVisibleItemIndex = 0;
            mySelectedItemIndex = -1;

            setupDropdownList();
            myText = Str.Empty;
            if (myDropdownText != null)
            {
                myDropdownText.setTextAsIs( myText.String);
            }
        }

        public void setOnSelectItemDelegate(ActionHandler selectItemDelegate)
        {
            mySelectItemDelegate = selectItemDelegate;
        }

        /// <summary>
        /// Showing always scrolls back to the first item and refreshes the rows, but the container
        /// is activated only when isActiveDeeply() is true. Nothing happens without a container.
        /// </summary>
        public void showList(bool isVisible)
        {
            if (myDropdownListContainer != null)
            {
                if (isVisible)
                {
                    if (isActiveDeeply())
                    {
                        myDropdownListContainer.setActive(true);
                    }

                    myFirstVisibleItemIndex = 0;
                    setupDropdownList();
                }
                else
                {
                    myDropdownListContainer.setActive(false);
                }
            }
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            serializer.add("windowPath", myWindowPath.String);
            serializer.add("hideList", myIsHideList);
            serializer.add("visibleItem", myVisibleItem);
        }

        /// <summary>
        /// These values drive onObjectCreated, so they must be read before it runs. A missing
        /// visibleItem is only logged at debug level, and the list gets no rows.
        /// </summary>
        protected override void _unSerializeImpl(JsonSerializer serializer)
        {
            base._unSerializeImpl(serializer);

            myWindowPath = serializer.getStr("windowPath");
            myIsHideList = serializer.getBool("hideList", true);
            myVisibleItem = serializer.getInt("visibleItem", 0);
            if (myVisibleItem == 0)
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("Error, visibleItemCount = 0 for NIDropDownList");
            }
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

        /// <summary>
        /// Row i shows item myFirstVisibleItemIndex + i. The row holding the selected item is
        /// disabled as a highlight: with selection 5 and offset 3, that is row 2. Rows past the end
        /// of the list have their container hidden; the others get their label set through the
        /// container, are shown, and are passed to the setup delegate.
        /// </summary>
        protected virtual void setupDropdownList()
        {
            if (myAllItems == null)
            {
                return;
            }

            for (int i = 0; i < myDropdownListButtons.Count; i++)
            {
                if (i == mySelectedItemIndex - myFirstVisibleItemIndex)
                {
                    myDropdownListButtons[i].setButtonEnabled(false, true);
                }
                else
                {
                    myDropdownListButtons[i].setButtonEnabled(true, true);
                }

                if (myFirstVisibleItemIndex + i >= myAllItems.Count)
                {
                    myDropdownListButtons[i].Parent.setActive(false);
                }
                else
                {
                    myDropdownListButtons[i].Parent.setTextAsIs("DropdownListText" + i.ToString(), getItem(i).String);
                    myDropdownListButtons[i].Parent.setActive(true);

                    if (mySetupItemButtonDelegate != null)
                    {
                        mySetupItemButtonDelegate(i, myDropdownListButtons[i]);
                    }
                }
            }
        }
    }
}
