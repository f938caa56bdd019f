using System;
using Collections;
using UnityEngine;

namespace ni.ui.controls.scroll
{
	/// <summary>
	/// The content of a SliderControl: a grid that shows count items in views of one item type,
	/// built only for the visible rows and filled by the view delegate.
	/// </summary>
	public interface IGridLayoutControl
	{
		void setGridItemType(Type itemType);

		/// <summary> The height of one item view, instead of the one measured from the first view. </summary>
		void setItemHeight(float height);

		/// <summary>
		/// Columns and rows of the grid (0 rows: as many as the items need), the gaps between
		/// them, and the offsets of the items.
		/// </summary>
		void setParameters(uint columns, uint rows, float columnGap, float rowGap, Vector2 offsets = default);

		void setup(uint count, OnProvideViewDelegate onProvideView, ValueCallback<IWindowControl> updateSizeDelegate = null);

		/// <summary> Removes the item views. </summary>
		void resetContent();

		/// <summary> The view of the item at index, or null when it is not shown. </summary>
		IWindowControl getVisibleItemView(int index);
	}
}
