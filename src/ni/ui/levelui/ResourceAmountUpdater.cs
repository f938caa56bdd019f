/*
 * Keeps a text object showing a resource amount clamped to a maximum, and replays an icon tween on
 * each change. The CalcVar constructor subscribes to the variable and writes its current value at
 * once. The other constructor binds no variable, so values arrive only through setNewValue, and
 * unlisten does nothing for it.
 */
using ni.animation.mesh;
using ni.game.based.text;
using ni.tween;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace ni.ui.levelui
{
	public class ResourceAmountUpdater
	{
		private readonly TextObjectTMP myTextObject;
		private readonly Str varName;
		private readonly MeshAnimator myIcon;
		private ulong myValueListener;
		private CalcVar myCalcVar;
		private ITween myTween;
		private int myMaxNumber = 999;

		public ResourceAmountUpdater(CalcVar calcVar, TextObjectTMP textObject, MeshAnimator resIcon)
		{
			myCalcVar = calcVar;
			varName = calcVar.getName();
			myTextObject = textObject;
			myIcon = resIcon;

			myValueListener = calcVar.addValueListener(varListenerHolder);
			// The first value is clamped to a fixed 999, because MaxNumber can only be set after
			// construction.
			var value = Mathf.Clamp((int) calcVar.getValue(), 0, 999);
			myTextObject.setTextAsIs(StringUtils.formatInt(value));
		}

		public ResourceAmountUpdater(TextObjectTMP textObject, MeshAnimator resIcon)
		{
			myTextObject = textObject;
			myIcon = resIcon;
		}

		public void unlisten()
		{
			if (myCalcVar != null)
				myCalcVar.removeValueListener(myValueListener);
		}

		public int MaxNumber
		{
			get { return myMaxNumber; }
			set { myMaxNumber = value; }
		}

		public void varListenerHolder(CalcVar calcVar, float oldValue, float newValue)
		{
			setNewValue(newValue);
		}

		public void setNewValue(float newValue)
		{
			if (myTextObject != null)
			{
				// Example: with MaxNumber 999, a value of 1500 shows 999 and a value of -3 shows
				// 0.
				var value = Mathf.Clamp(TypeConvert.asInt(newValue), 0, myMaxNumber);
				myTextObject.setTextAsIs(StringUtils.formatInt(value));
			}

			if (myIcon != null)
			{
				// The tween is created once and then rewound and re-added on every change, so each
				// update restarts the same effect.
				if (myTween == null)
				{
					myTween = TweenEffects.resourceProducedEffect(myIcon.transform, false);
				}

				myTween.rewind();
				TweenEngine.addTween(myTween);
			}
		}
	}
}
