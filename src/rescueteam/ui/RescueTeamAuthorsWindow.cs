using System;

using ni.ui.alignment;
using ni.ui.controls.scroll;
using ni.ui.controls;
using ni.utils.str;
using ni.ui;
using ni.game.based.text;
using ni.game;
using ni.animation;
using ni.game.based;
using ni.animation.mesh;
using ni.tween;
using ni.tween.ease;
using ni.core;
using ni.events;
using App;

using Type = System.Type;

namespace rescueteam.ui
{
	public class RescueTeamAuthorsWindow : MeshAnimator
	{
		private SliderControl mySlider;

		private ITween moveTextTween;

		private static readonly uint myItemsCount = getItemsCount();
		
		/// <summary>
		/// Counts credits by asking for %credits_1%, %credits_2% and so on until the locale returns
		/// the key string unchanged, which means the entry is missing. For example, if keys 1 to 3
		/// exist, the lookup for key 4 echoes its key and the method returns 3.
		/// </summary>
		private static uint getItemsCount()
		{
			uint count = 0;

			while (true)
			{
				string name = StringUtils.createString("%credits_", (count + 1).ToString(), "%");
				string result = GameContext.locale.GetString(Str.create(name));
				if (result == name)
				{
					return count;
				}
				count++;
			}
		}

		public override void onObjectCreated()
		{
			base.onObjectCreated();

			mySlider = this.findChildByNameAndTypeDeep<SliderControl>("sliderControl");

			setup();

			// The tween duration grows with the amount of text, so 10 credit lines give a duration
			// of 12. The tween is created once here and reused on every activation.
			moveTextTween = new TweenChain(new Tween(myItemsCount * 1.2f, 0, 1, EaseLinear.easeNone,
				delegate(float value)
				{
					mySlider.setContentPosition(value);
				}
			), false).repeatable(true);

			// The tween is owned by this window and destroyed with it.
			addDestroyHandler(() =>
			{
				moveTextTween.destroy();
			});
		}

		private void setup()
		{
			int offset = 10;

			IGridLayoutControl container = mySlider.getContentContainer();
			container.resetContent();
			container.setGridItemType(typeof(AuthorsTextItem));
			container.setParameters(1, 0, 0.1f, 0.1f, new UnityEngine.Vector2(0.96f, 0));
			container.setup((Str.isNullOrEmpty(ConfigConstants.CopyrightLocalizationKey())) ? myItemsCount : (uint)(myItemsCount + offset), (id, item) =>
			{
				AuthorsTextItem textItem = (AuthorsTextItem)item;

				if (id < myItemsCount)
				{
					textItem.Text.setText(StringUtils.createString("%credits_", (id + 1).ToString(), "%"));
				}
				else if (id == myItemsCount)
				{
					textItem.Text.setText(ConfigConstants.CopyrightLocalizationKey().String);
				}
				else
				{
					textItem.Text.setText(string.Empty);
				}
			});
		}

		protected override void onSetActive(bool isActive)
		{
			if (isActive)
			{
				// Rewinding and resetting the position first makes every showing start from the
				// top rather than where the last one stopped.
				moveTextTween.rewind();	//reset tween
				mySlider.setContentPosition(0);
				TweenEngine.addTween(moveTextTween);
			}
			else
			{
				TweenEngine.removeTween(moveTextTween);
			}
		}
	}
}
