/*
 * UI window that reapplies App.PositionUtils.ApplyTilt to its transform with 10f on every update
 * event.
 */
using ni.ui;
using UnityEngine;

namespace ni.game.tutorial
{
	public class FogScreen : UIWindowBaseObject
	{
		protected override void onUpdateEvent()
		{
			base.onUpdateEvent();

			App.PositionUtils.ApplyTilt(transform, 10f);
		}
	}
}
