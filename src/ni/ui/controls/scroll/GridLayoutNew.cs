/*
 * Lays out a scrolling grid that recycles a fixed set of cell views loaded from a window template
 * path. setup builds it only once, since it neither clears the rows nor destroys earlier cells;
 * resetContent must run before the grid is set up again. It keeps one row beyond those that fit in
 * the bounds, places rows at positive window Y, and reads its scroll offset from the negated
 * window Y.
 */
using System;
using System.Collections.Generic;
using App;
using Collections;
using ni.game.based;
using ni.game.based.text;
using ni.utils;
using ni.utils.material;
using ni.utils.math;
using UnityEngine;
using UnityEngine.Rendering;

namespace ni.ui.controls.scroll
{
	public abstract class GridLayoutNewClass : GridLayoutNew
	{
		public static GridLayoutNew build()
		{
			GridLayoutNew result = BaseObject.startObjectCreation<GridLayoutNew>();
			construct(result);

			return result;
		}

		public static void construct(GridLayoutNew control)
		{
			control.onObjectCreated();
		}
	}

	public class GridLayoutNew : BaseObject, IGridLayoutNew, IWindowControl
	{
		#region GridRow

		public class GridRow
		{
			private int myRowId;

			private readonly uint myColumnCount;
			private readonly float myColumnGap;
			private readonly float myRowGap;

			private readonly List<IWindowControl> myItems = new();
			private readonly OnProvideViewDelegate myOnProvideView;
			private readonly GridLayoutNew myGridLayout;

			public GridRow(int rowId, uint columnCount, float columnGap,
						   float rowGap, OnProvideViewDelegate onProvideView,
						   GridLayoutNew gridLayout)
			{
				myGridLayout = gridLayout;
				myOnProvideView = onProvideView;
				myRowId = rowId;
				myColumnCount = columnCount;
				myColumnGap = columnGap;
				myRowGap = rowGap;
			}

			/// <summary>
			/// Cells are refilled only when the id actually changes; positions are reapplied either
			/// way.
			/// </summary>
			public void setId(int rowId)
			{
				int oldRowId = myRowId;
				myRowId = rowId;
				setPositions(oldRowId != rowId);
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

			/// <summary>
			/// Only the first myColumnCount cells are placed. Activation is decided only when
			/// refilling, so with false each cell keeps its current active state.
			/// </summary>
			public void setPositions(bool callUpdateDelegates)
			{
				for (uint i = 0; i < myColumnCount && i < myItems.Count; i++)
				{
					var item = myItems[(int)i];

					item.setWindowX(i * (item.getWindowWidth() + myColumnGap));

					// Y grows with the row id: row 2, with cells 40 high and a gap of 5, sits at
					// 90.
					item.setWindowY(myRowId * (item.getWindowHeight() + myRowGap));

					if (callUpdateDelegates)
					{
						int index = (int)(myRowId * myColumnCount + i);
						// The buffer row at id -1 and any cells past the item count are hidden and
						// are not passed to the provider.
						if (index > -1 && index < myGridLayout.myItemsCount)
						{
							((BaseObject)item).setActive(true);
							myOnProvideView(index, item);
						}
						else
						{
							((BaseObject)item).setActive(false);
						}
					}
				}
			}
		}

		#endregion

		private uint myColumnCount = 1;
		private uint myRowCount = 1;

		private string GRID_ITEM = string.Empty;

		private float myColumnGap;
		private float myRowGap;

		private uint myItemsCount;

		private Dictionary<int, GridRow> myRows = new();
		private float myItemHeight = -1;

		private int myTopIndex = -1;

		private float myBoundsWidth;
		private float myBoundsHeight;

		private uint myVisibleColumns;
		private uint myVisibleRows;

		private OnProvideViewDelegate myOnProvideView;

		private GridRow myBufferRow;

		private IScroll myScrollControl;

		public override void onObjectCreated()
		{
			base.onObjectCreated();
			registerForUpdates();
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
		/// Destroys every child and resets the counts, gaps, height and provider. The template
		/// path, the bounds and the scroll control are kept.
		/// </summary>
		public void resetContent()
		{
			myRows.Clear();
			myBufferRow = null;
			myTopIndex = -1;
			myItemsCount = 0;
			myRowCount = 1;
			myColumnCount = 1;
			myItemHeight = -1;
			myRowGap = 0;
			myColumnGap = 0;

			myOnProvideView = null;

			myVisibleColumns = 0;
			myVisibleRows = 0;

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

		public void setup(uint count, OnProvideViewDelegate onProvideView)
		{
			myOnProvideView = onProvideView;

			myItemsCount = count;

			var newItem = addItem();

			myRowCount = myItemsCount / myColumnCount;
			if (myItemsCount % myColumnCount != 0)
			{
				myRowCount++;
			}

			var row = new GridRow(0, myColumnCount, myColumnGap, myRowGap, myOnProvideView, this);
			// Dictionary.Add throws on an existing key, so row 0 must not exist yet; resetContent
			// ensures that.
			myRows.Add(0, row);

			row.addItem(newItem);

			if (NIMathUtils.equal(myItemHeight, -1))
			{
				myItemHeight = newItem.getWindowHeight() + myRowGap;
			}

			// Row pitch times row count, minus one trailing gap: 4 rows at a pitch of 50 with a
			// gap of 5 give 195.
			float height = myRowCount * myItemHeight;
			if (myRowCount > 0)
			{
				height -= myRowGap;
			}

			setWindowHeight(height);

			// One spare row beyond those that fit: bounds of 300 at a pitch of 50 give 6 + 1 = 7
			// rows.
			myVisibleRows = (uint)(myBoundsHeight / myItemHeight) + 1;

			for (uint i = 1; i < myVisibleRows; i++)
			{
				myRows.Add((int)i, new GridRow((int)i, myColumnCount, myColumnGap, myRowGap, myOnProvideView, this));
			}

			// The grid lays out myColumnCount columns, whatever the bounds' width would hold: a
			// cell narrower than half the bounds must not count as a second column, whose cells
			// would have no row.
			myVisibleColumns = myColumnCount;

			uint objectCount = myVisibleColumns * myVisibleRows;
			if (objectCount > myItemsCount)
			{
				objectCount = myItemsCount;
			}
			else
			{
				myBufferRow = new GridRow(-1, myColumnCount, myColumnGap, myRowGap, myOnProvideView, this);
			}

			for (uint i = 1; i < objectCount; i++)
			{
				newItem = addItem();
				uint rowIndex = i / myColumnCount;
				myRows[(int)rowIndex].addItem(newItem);
			}

			if (myBufferRow != null)
			{
				for (uint i = 0; i < myColumnCount; i++)
				{
					newItem = addItem();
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
				// The wheel stays off while every row fits in the visible ones, for example 7 rows
				// against 7 visible.
				if (getRowCount() <= getVisibleRows())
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

		/// <summary>
		/// Loads the template and moves it to the first sibling position. Every descendant then
		/// gets stencil value 255 with the Always comparison, so the stencil test always passes for
		/// the cell.
		/// </summary>
		private BaseObject addItem()
		{
			BaseObject newItem = GameContext.windowManager.loadWindowControl<BaseObject>(getGridItemTemplate());
			newItem.transform.SetSiblingIndex(0);
			newItem.forEachChildren<BaseObject>(child =>
			{
				if (child is TextObjectTMP text)
				{
					// fontSharedMaterial is shared by every text that uses that font material, so
					// these stencil settings reach those texts too.
					text.getTextMesh().fontSharedMaterial.SetInt(MaterialUtils._Stencil, 255);
					text.getTextMesh().fontSharedMaterial.SetInt(MaterialUtils._StencilComp, (int)CompareFunction.Always);
				}
				else if (child.rendererHolder != null)
				{
					child.stencilMask = 255;
					child.stencilComp = (int)CompareFunction.Always;
					child.updateShader();
				}

				return true;
			});
			addChild(newItem, default);
			return newItem;
		}

		/// <summary>
		/// Throws for indices outside the item count, and returns null for an index that no current
		/// row shows.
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

		public string getGridItemTemplate()
		{
			return GRID_ITEM;
		}

		public void setGridItemTemplate(string templatePath)
		{
			GRID_ITEM = templatePath;
		}

		public void setParameters(uint columns, uint rows,
								  float columnGap, float rowGap)
		{
			myColumnCount = columns;
			myRowCount = rows;
			myColumnGap = columnGap;
			myRowGap = rowGap;
		}

		public void changePosition()
		{
			if (myBufferRow != null)
			{
				// The offset is the negated window Y, and topIndex is the number of whole rows it
				// covers: 120 at a pitch of 50 gives 2.
				float myY = -getWindowY();
				//no scrolling down
				int topIndex = -1;
				if (myY > 0)
				{
					topIndex = (int)(myY / myItemHeight);
				}

				int change = myTopIndex - topIndex;
				if (change == 0)
				{
					return;
				}
				else if (change == -1)
				{
					// The top index grew by one. The old top row becomes the buffer as it is, and
					// the old buffer takes the key after the last row and refills.
					var newBufRow = myBufferRow;
					int newRowKey = myTopIndex + myRows.Count + 1;

					myBufferRow = myRows[topIndex];
					myRows.Remove(topIndex);

					myRows.Add(newRowKey, newBufRow);

					newBufRow.setId(newRowKey);
				}
				else if (change == 1)
				{
					// The top index shrank by one. The last row becomes the buffer under the new
					// top index, and the old buffer, already numbered with the old top index,
					// takes that key.
					var newBufRow = myBufferRow;
					int newRowKey = myTopIndex - 1;

					myBufferRow = myRows[myTopIndex + myRows.Count];
					myBufferRow.setId(newRowKey);
					myRows.Remove(myTopIndex + myRows.Count);

					myRows.Add(myTopIndex, newBufRow);
				}
				else
				{
					// After a larger jump every row is renumbered in enumeration order from the
					// new top index plus one, and the buffer takes the top index.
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
