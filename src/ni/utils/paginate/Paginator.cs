/*
 * Shows a list in fixed-size, 1-based pages. The item and page counts are fixed when the paginator
 * is built, while getItem reads the live list. The next/previous methods move the current page,
 * and the item lookups use it to offset indices within the page.
 */
using System;
using System.Collections.Generic;

namespace ni.utils.paginate {
    public class Paginator<T> {

        private readonly List<T> myItems;

        private readonly int myTotalItems;
        private readonly int myTotalPages;

        private readonly int myItemsOnPage;
        private int myCurrentPage;

        public Paginator(List<T> allItems, int itemsOnPage) {
            myItems = allItems;

            myTotalItems = allItems.Count;

            myItemsOnPage = itemsOnPage;
            // For example, 10 items at 4 per page gives 3 pages; an empty list gives 0 pages, so
            // gotoNextPage never advances.
            myTotalPages = (int) Math.Ceiling((float) myTotalItems / itemsOnPage);

            myCurrentPage = 1;
        }

        public T getItem(int indexOnPage) {
            // No range check here; call isItemExists first. On page 2 with 4 per page, index 1
            // reads item 5.
            return myItems[indexOnPage + (myCurrentPage - 1) * myItemsOnPage];
        }

        public bool isItemExists(int indexOnPage) {
            if (indexOnPage < 0 || indexOnPage >= myItemsOnPage) return false;
            // Past the end of a short last page: with 10 items on page 3, only indices 0 and 1
            // exist.
            return indexOnPage + (myCurrentPage - 1) * myItemsOnPage < myTotalItems;
        }

        public bool gotoNextPage() {
            if (myCurrentPage < myTotalPages) {
                myCurrentPage++;
                return true;
            } else {
                return false;
            }
        }

        public bool gotoPreviousPage() {
            if (myCurrentPage > 1) {
                myCurrentPage--;
                return true;
            } else {
                return false;
            }
        }
    }
}
