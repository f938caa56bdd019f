using App.Processing;

namespace ni.ui.controls.scroll
{
	/// <summary>
	/// A scroll bar that a grid or slide area follows: its position is a percentage from 0 to 1,
	/// and the change delegate is called whenever it moves.
	/// </summary>
	public interface IScroll
	{
		float getPercentage();

		/// <summary> Clamped to 0..1. </summary>
		void setPercentage(float percentage);

		void setChangeScrollDelegate(ActionHandler changeScrollDelegate);

		void setWheelEnabled(bool isEnabled);

		bool getWheelEnabled();

		bool isHorizontal();

		void setEnabled(bool isEnabled);
	}
}
