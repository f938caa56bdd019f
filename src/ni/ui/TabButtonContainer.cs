/*
 * Runs a row of tab buttons, of which at most one is selected at a time, and keeps the selected
 * one on top in z. After loading, every tab gets a z stacked by its index. initializeItemByIndex
 * wires a button to a click handler that deselects the previous tab and selects this one, and can
 * call an extra delegate. selectTabByIndex selects a tab from code in the same way. Every
 * selection first resets all the z values and then lifts the chosen tab above them all.
 */
using App;
using App.Processing;
using ni.game.based;
using ni.ui.controls;
using ni.utils.str;

namespace ni.ui
{
    public class TabButtonContainer : ItemContainer<TabButtonControl>
    {
        private TabButtonControl myCurrentTabButton;

        protected override void _unSerializeImpl(ni.serialization.JsonSerializer serializer)
        {
            base._unSerializeImpl(serializer);

            if (myItems.Count > 0)
            {
                setZForTabs();
            }
        }

        /// <summary>
        /// Spreads the tabs in z by index. With step d and three tabs they get 3d, 2d and d, so
        /// earlier tabs get the larger multiples.
        /// </summary>
        private void setZForTabs()
        {
            for (int i = 0; i < myItems.Count; i++)
            {
                myItems[i].TransformDataComponent.SetZ(defaultChildPosition.z * (myItems.Count - i));
                myItems[i].TransformDataComponent.ApplyChanges();
            }
        }

        public void initializeItemByIndex(int index, BaseObject container, Str title)
        {
            // Indices past the end are logged at debug level and ignored; the tab then keeps its
            // old listener.
            if (index > myItems.Count - 1)
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("TabContainer, out of range. Return");
                return;
            }

            TabButtonControl btn = myItems[index];
            btn.setContainer(container);
            btn.Text.setText(title.String);
            // The handler captures btn and index. Clicking the tab that is already selected does
            // nothing.
            ActionHandler onClickButton = () =>
            {
                if (myCurrentTabButton != btn)
                {
                    if (myCurrentTabButton != null)
                    {
                        myCurrentTabButton.disableTab();
                    }

                    selectTabDelegate(index);
                }
            };
            btn.setTabButtonListener(onClickButton);
        }

        public void initializeItemByIndex(int index, ActionHandler voidDelegate, Str title)
        {
            if (index > myItems.Count - 1)
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("TabContainer, out of range. Return");
                return;
            }

            TabButtonControl btn = myItems[index];
            btn.Text.setText(title.String);
            ActionHandler onClickButton = () =>
            {
                if (myCurrentTabButton != btn)
                {
                    if (myCurrentTabButton != null)
                    {
                        myCurrentTabButton.disableTab();
                    }

                    selectTabDelegate(index);
                }
                // The extra delegate runs on every click, including a click on the tab that is
                // already selected.
                voidDelegate();
            };
            btn.setTabButtonListener(onClickButton);
        }

        private void selectTabDelegate(int index)
        {
            setZForTabs();
            myCurrentTabButton = myItems[index];
            myCurrentTabButton.selectTab();
            // A multiple of count + 1 is one step past the largest that setZForTabs gives, so the
            // selected tab's z stands above every other tab's.
            myCurrentTabButton.TransformDataComponent.SetZ(defaultChildPosition.z * (myItems.Count + 1));
            myCurrentTabButton.TransformDataComponent.ApplyChanges();
        }

        public void selectTabByIndex(int index)
        {
            if (index > myItems.Count - 1)
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("TabContainer, selectTabByIndex out of range. Return");
                return;
            }

            // All tabs are disabled before the selection is applied.
            for (int i = 0; i < myItems.Count; i++)
            {
                myItems[i].disableTab();
            }

            selectTabDelegate(index);
        }
    }
}
