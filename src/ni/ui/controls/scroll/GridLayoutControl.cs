/*
 * Lays out a vertically scrolling grid that recycles a fixed set of cell views. Only enough rows
 * to fill the bounds, plus spares, are created, and each row asks the provider delegate to fill
 * its cells for the item indices it currently shows. setParameters, setGridItemType and setBounds
 * must precede setup or changeItemsCount, which build the rows. As the content moves,
 * changePosition moves one buffer row between the top and the bottom, or renumbers every row after
 * a larger jump, so the number of views never changes.
 */
using System;
using System.Collections.Generic;
using App;
using Collections;
using ni.game.based;
using ni.game.based.ui;
using ni.utils.math;
using UnityEngine;

namespace ni.ui.controls.scroll
{
	public abstract class GridLayoutControlClass : GridLayoutControl
	{
		public static GridLayoutControl build(string objectName)
		{
			GridLayoutControl result = BaseObject.startObjectCreation<GridLayoutControl>();
			construct(result, objectName);

			return result;
		}

		/// <summary>
		/// The name is set before onObjectCreated runs, which registers the control for updates.
		/// </summary>
		public static void construct(GridLayoutControl control, string objectName)
		{
			control.name = objectName;
			control.onObjectCreated();
		}
	}

	public class GridLayoutControl : NIContainer, IGridLayoutControl, IWindowControl
	{
		#region GridRow

		/// <summary>
		/// One line of recycled cells. Row id r shows item indices r*columns up to
		/// r*columns+columns-1, so with 3 columns row 2 shows items 6, 7 and 8.
		/// </summary>
		public class GridRow
		{
			private int myRowId;

			private readonly uint myColumnCount;
			private readonly float myColumnGap;
			private readonly float myRowGap;
			private Vector2 myOffset;

			private readonly List<IWindowControl> myItems = new();
			private readonly OnProvideViewDelegate myOnProvideView;
			private readonly GridLayoutControl myGridLayout;

			public GridRow(int rowId, uint columnCount, float columnGap,
						   float rowGap, OnProvideViewDelegate onProvideView,
						   GridLayoutControl gridLayout, Vector2 offset)
			{
				myGridLayout = gridLayout;
				myOnProvideView = onProvideView;
				myRowId = rowId;
				myColumnCount = columnCount;
				myColumnGap = columnGap;
				myRowGap = rowGap;
				myOffset = offset;
			}

			public void setId(int rowId)
			{
				myRowId = rowId;
				setPositions(true);
			}

			public bool isAnyItemHovered()
			{
				for (uint i = 0; i < myColumnCount && i < myItems.Count; i++)
				{
					BaseObject item = (BaseObject)myItems[(int)i];

					if (item.isActive())
					{
						if (GameContext.windowManager.isHovered(item))
						{
							return true;
						}
					}
				}

				return false;
			}

			public IWindowControl getVisibleItemView(int index)
			{
				for (uint i = 0; i < myColumnCount && i < myItems.Count; i++)
				{
					int itemIndex = (int)(myRowId * myColumnCount + i);
					if (index == itemIndex)
					{
						return myItems[(int)i];
					}
				}

				return null;
			}

			public void addItem(IWindowControl item)
			{
				myItems.Add(item);
			}

			public void setPositions(bool callUpdateDelegates)
			{
				for (uint i = 0; i < myItems.Count; i++)
				{
					IWindowControl item = myItems[(int)i];

					int index = (int)(myRowId * myColumnCount + i);
					// Cells whose index falls outside 0 to the item count are hidden and are not
					// passed to the provider. Examples are the buffer row at id -1 and the tail of
					// the last row.
					if (index > -1 && index < myGridLayout.myItemsCount)
					{
						((BaseObject)item).setActive(true);
						if (callUpdateDelegates)
						{
							myOnProvideView(index, item);
						}
					}
					else
					{
						((BaseObject)item).setActive(false);
					}

					// X grows by column and Y falls by row, each shifted by the grid's offsets.
					// For id -1 the row sits one pitch above row 0.
					item.setControlX(i * (item.getWindowWidth() + myColumnGap) + myOffset.x);
					item.setControlY(-myRowId * (item.getWindowHeight() + myRowGap) + myOffset.y);
				}
			}
		}

		#endregion

		private uint myColumnCount = 1;
		private uint myRowCount = 1;

		private Type GRID_ITEM;

		private float myColumnGap;
		private float myRowGap;

		private uint myItemsCount;

		private Dictionary<int, GridRow> myRows = new();
		private float myItemWidth = -1;
		private float myItemHeight = -1;

		/// <summary>
		/// Row id held by the buffer row. The other rows use keys myTopIndex+1 to
		/// myTopIndex+myRows.Count, and changePosition relies on this when it picks rows by key.
		/// </summary>
		private int myTopIndex = -1;

		private float myBoundsWidth;
		private float myBoundsHeight;

		private uint myVisibleColumns;
		private uint myVisibleRows;

		private OnProvideViewDelegate myOnProvideView;

		private IScroll myScrollControl;

		/// <summary>
		/// Exists only when the items fill every visible cell. It holds the row just above the
		/// visible ones.
		/// </summary>
		private GridRow myBufferRow;

		private Vector2 myOffsets;

		public override void onObjectCreated()
		{
			base.onObjectCreated();
			registerForUpdates();
		}

		public override void layout()
		{
		}

		public uint getVisibleRows()
		{
			return myVisibleRows;
		}

		public uint getRowCount()
		{
			return myRowCount;
		}

		public void setBounds(float width, float height)
		{
			myBoundsWidth = width;
			myBoundsHeight = height;
		}

		/// <summary>
		/// Destroys every child and returns the counts, gaps, sizes, offsets and delegates to their
		/// defaults. The item type, the bounds and the scroll control are kept.
		/// </summary>
		public void resetContent()
		{
			myRows.Clear();
			myBufferRow = null;
			myTopIndex = -1;
			myItemsCount = 0;
			myRowCount = 1;
			myColumnCount = 1;
			myItemWidth = -1;
			myItemHeight = -1;
			myRowGap = 0;
			myColumnGap = 0;

			myOnProvideView = null;
			myUpdateSizeDelegate = null;

			myVisibleColumns = 0;
			myVisibleRows = 0;

			myOffsets = default;

			var children = getChildren();
			for (int i = children.GetCount() - 1; i >= 0; i--)
			{
				children.GetItem(i).destroy();
			}
		}

		public void setItemHeight(float height)
		{
			myItemHeight = height;
		}

		public float getItemHeight()
		{
			return myItemHeight;
		}

		public float getItemWidth()
		{
			return myItemWidth;
		}

		private ValueCallback<IWindowControl> myUpdateSizeDelegate;

		public void setup(uint count, OnProvideViewDelegate onProvideView, ValueCallback<IWindowControl> updateSizeDelegate = null)
		{
			myUpdateSizeDelegate = updateSizeDelegate;

			myOnProvideView = onProvideView;
			changeItemsCount(count);
		}

		public void changeItemsCount(uint count)
		{
			myItemsCount = count;

			myBufferRow = null;
			myTopIndex = -1;

			var oldChildren = getChildren();
			for (int i = oldChildren.GetCount() - 1; i >= 0; i--)
			{
				oldChildren.GetItem(i).destroy();
			}

			var newItem = addItemControl();

			// The size delegate runs on the first cell before that cell's height is measured for
			// myItemHeight.
			if (myUpdateSizeDelegate != null)
			{
				myUpdateSizeDelegate(newItem);
			}

			// Row count is rounded up: 7 items in 3 columns give 2 rows plus 1, so 3. The column
			// count must be nonzero.
			myRowCount = myItemsCount / myColumnCount;
			if (myItemsCount % myColumnCount != 0)
			{
				myRowCount++;
			}

			// A grid set up again (a list refilled) builds its rows anew.
			myRows.Clear();

			var row = new GridRow(0, myColumnCount, myColumnGap, myRowGap, myOnProvideView, this, myOffsets);
			myRows.Add(0, row);

			row.addItem(newItem);

			// A height of -1 means unset, so the row pitch becomes the first cell's height plus
			// the row gap.
			if (NIMathUtils.equal(myItemHeight, -1))
			{
				myItemHeight = newItem.getWindowHeight() + myRowGap;
			}

			// The last row has no trailing gap: 3 rows at a pitch of 110 with a gap of 10 give 330
			// - 10 = 320, less the vertical offset.
			float height = myRowCount * myItemHeight - myOffsets.y;
			if (myRowCount > 0)
			{
				height -= myRowGap;
			}

			// The percentage is read before the height changes and is restored after the rebuild,
			// so the scroll position survives a new count.
			float percentage = myScrollControl != null ? myScrollControl.getPercentage() : 0;

			setWindowHeight(height);

			onApplyModifications();

			// Two rows beyond those that fit are kept: bounds of 500 at a pitch of 110 give 4 + 2
			// = 6 rows, keys 0 to 5.
			uint rows = (uint)(myBoundsHeight / myItemHeight);
			myVisibleRows = rows + 2;

			for (uint i = 1; i < myVisibleRows; i++)
			{
				myRows.Add((int)i, new GridRow((int)i, myColumnCount, myColumnGap, myRowGap, myOnProvideView, this, myOffsets));
			}

			// The grid lays out myColumnCount columns, whatever the bounds' width would hold: a
			// cell narrower than half the bounds must not count as a second column, whose cells
			// would have no row.
			myVisibleColumns = myColumnCount;

			// With 3 columns and 6 rows there are 18 cells. 10 items need only 10 views and no
			// buffer row, while 50 items get 18 views plus a 3-cell buffer row.
			uint objectCount = myVisibleColumns * myVisibleRows;
			if (objectCount > myItemsCount)
			{
				objectCount = myItemsCount;
			}
			else
			{
				myBufferRow = new GridRow(-1, myColumnCount, myColumnGap, myRowGap, myOnProvideView, this, myOffsets);
			}

			for (uint i = 1; i < objectCount; i++)
			{
				newItem = addItemControl();
				uint rowIndex = i / myColumnCount;
				myRows[(int)rowIndex].addItem(newItem);
			}

			if (myBufferRow != null)
			{
				for (uint i = 0; i < myColumnCount; i++)
				{
					newItem = addItemControl();
					myBufferRow.addItem(newItem);
				}

				myBufferRow.setPositions(true);
			}

			for (int i = 0; i < myRows.Count; i++)
			{
				myRows[i].setPositions(true);
			}

			if (myScrollControl != null)
			{
				myScrollControl.setPercentage(percentage);
			}

			if (myScrollControl != null)
			{
				// With 3 rows and 6 visible rows, 3 + 1 < 6, so the wheel is turned off.
				if (getRowCount() + 1 < getVisibleRows())
				{
					myScrollControl.setWheelEnabled(false);
				}
				else
				{
					myScrollControl.setWheelEnabled(true);
				}

				myScrollControl.setEnabled(getWindowHeight() > myBoundsHeight);
			}
		}

		public void setWheelEnabled(bool isWheelEnabled)
		{
			myScrollControl.setWheelEnabled(isWheelEnabled);
		}

		public bool getWheelEnabled()
		{
			return myScrollControl.getWheelEnabled();
		}

		public bool isAnyItemHovered()
		{
			foreach (GridRow row in myRows.Values)
			{
				if (row.isAnyItemHovered())
				{
					return true;
				}
			}

			if (myBufferRow != null && myBufferRow.isAnyItemHovered())
			{
				return true;
			}

			return false;
		}

		private BaseObject addItemControl()
		{
			var newItem = BaseObject.createObject<BaseObject>(getGridItemType());
			BaseObject.setStencilMask(newItem, 255, true);
			addChild(newItem, default);
			return newItem;
		}

		/// <summary>
		/// Indices out of range throw. An index in range that no current row shows, for instance
		/// one scrolled out of view, returns null.
		/// </summary>
		public IWindowControl getVisibleItemView(int index)
		{
			if (index < 0 || index >= myItemsCount)
			{
				throw new ArgumentOutOfRangeException(nameof(index));
			}

			IWindowControl result = null;

			if (myBufferRow != null)
			{
				result = myBufferRow.getVisibleItemView(index);
			}

			if (result == null)
			{
				foreach (GridRow row in myRows.Values)
				{
					result = row.getVisibleItemView(index);
					if (result != null)
					{
						break;
					}
				}
			}

			return result;
		}

		public Type getGridItemType()
		{
			return GRID_ITEM;
		}

		public void setGridItemType(Type itemType)
		{
			GRID_ITEM = itemType;
		}

		public void setParameters(uint columns, uint rows,
								  float columnGap, float rowGap, Vector2 offsets)
		{
			myColumnCount = columns;
			myRowCount = rows;
			myColumnGap = columnGap;
			myRowGap = rowGap;
			myOffsets = offsets;
		}

		public void changePosition()
		{
			if (myBufferRow != null)
			{
				float myY = getControlY();
				//no scrolling down
				int topIndex = -1;
				if (myY > 0)
				{
					topIndex = (int)(myY / myItemHeight);
				}

				// change is the old top index minus the new one: -1 means it grew by one, 1 means
				// it shrank by one, and anything else is a jump.
				int change = myTopIndex - topIndex;
				if (change == 0)
				{
					return;
				}
				else if (change == -1)
				{
					// The old top row becomes the buffer unchanged, and the old buffer moves to
					// the key after the last row and refills. With 6 rows and a top index of -1, a
					// new top of 0 makes row 0 the buffer and the old buffer row 6.
					var newBufRow = myBufferRow;
					int newRowKey = myTopIndex + myRows.Count + 1;

					myBufferRow = myRows[topIndex];
					myRows.Remove(topIndex);

					myRows.Add(newRowKey, newBufRow);

					newBufRow.setId(newRowKey);
				}
				else if (change == 1)
				{
					// The last row becomes the buffer, renumbered to the new top index. The old
					// buffer, whose id already equals the old top index, takes that key without a
					// refill.
					var newBufRow = myBufferRow;
					int newRowKey = myTopIndex - 1;

					myBufferRow = myRows[myTopIndex + myRows.Count];
					myBufferRow.setId(newRowKey);
					myRows.Remove(myTopIndex + myRows.Count);

					myRows.Add(myTopIndex, newBufRow);
				}
				else
				{
					// After a jump every row is renumbered consecutively from the new top index
					// plus one, in the dictionary's enumeration order, and the buffer takes the
					// top index.
					Dictionary<int, GridRow> newRows = new();

					myTopIndex = topIndex;
					int rowIndex = topIndex + 1;

					foreach (GridRow row in myRows.Values)
					{
						newRows.Add(rowIndex, row);
						row.setId(rowIndex);
						rowIndex++;
					}

					myBufferRow.setId(myTopIndex);

					myRows = newRows;
				}

				myTopIndex = topIndex;
			}
		}

		protected override void onUpdateEvent()
		{
		}

		public void setScrollControl(IScroll scrollControl)
		{
			myScrollControl = scrollControl;
		}

		public IScroll getScrollControl()
		{
			return myScrollControl;
		}
	}
}
