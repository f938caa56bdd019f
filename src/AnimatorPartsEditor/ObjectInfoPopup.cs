/*
 * Shows a text popup whose Multiline background is resized to fit its text. onObjectCreated finds
 * both children by name before SetInfoText or GetPopupHeight use them.
 */
using App;
using ni.game.based.text;
using ni.ui;
using UnityEngine;

namespace AnimatorPartsEditor
{
	public class ObjectInfoPopup : UIWindowBase
	{
		public override void onObjectCreated()
		{
			base.onObjectCreated();
			this.myInfoMultline = this.findChildByNameAndTypeDeep<Multiline>("InfoMultiline");
			this.myInfoText = this.findChildByNameAndTypeDeep<TextObjectTMP>("InfoText");
		}

		/// <summary>
		/// Sets part 2's height to the text's bounds height, centres the text at minus half the
		/// window height, and raises the multiline by its height plus 0.32, which is the value
		/// GetPopupHeight returns.
		/// </summary>
		public void SetInfoText(string text)
		{
			if (this.myInfoText != null)
			{
				this.myInfoText.setTextAsIs(text);
				if (this.myInfoMultline != null)
				{
					Bounds bounds = this.myInfoText.getBounds();
					this.myInfoMultline.setPartHeight(2, bounds.size.y);
					this.myInfoMultline.applyModifications();
					PositionUtils.setLocalPositionY(this.myInfoText.transform, -this.myInfoMultline.getWindowHeight() / 2f);
					PositionUtils.setLocalPositionY(this.myInfoMultline.transform, this.myInfoMultline.getWindowHeight() + 0.32f);
				}
			}
		}

		public float GetPopupHeight()
		{
			return this.myInfoMultline.getWindowHeight() + 0.32f;
		}

		private Multiline myInfoMultline;

		private TextObjectTMP myInfoText;
	}
}
