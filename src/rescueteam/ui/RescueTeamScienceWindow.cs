/*
 * Shows the research items as ScienceItemButton children under a researched-count header.
 * initialize subscribes to research-point updates and to the base level being initialized, adds
 * the header and one content item, and collects the buttons inside it. reinitialize later re-reads
 * each button's status and rewrites the header. When the base level loads with an item ready to
 * buy, a notification indicator is fired for the science button.
 */
using App;
using Collections;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.ui;
using ni.ui.alignment;
using ni.ui.controls.scroll;
using ni.ui.levelui;
using ni.ui.windows;
using ni.ui.windows.notification;
using ni.utils;
using ni.utils.str;
using rescueteam.ui.components;
using rescueteam.utils;

namespace rescueteam.ui
{
	public class RescueTeamScienceWindow:LevelUISingularWindow
	{
		/// <summary>
		/// Static, so every instance shares this list; initializeScienceButtons clears it before
		/// filling it.
		/// </summary>
		private static readonly ItemList<ScienceItemButton> myScienceButtons = new ItemList<ScienceItemButton>(8);
		
		private SliderControlNew mySliderControlNew;
		private TextObjectTMP myTotalCountText;

		public override void onObjectCreated()
		{
			base.onObjectCreated();
			
			name = "scienceWindow";
			
			BuyItemUtil.setWindowName(this, "%scienceWindow%");
		}
		
		public override void initialize()
		{
			// Only changes to research points refresh the buttons; other resource updates are
			// ignored.
			listenEvents <GlobalResourceUpdateEvent>(evt =>
			{
				if (evt.ResName == SpecialResource.RESEARCH_POINTS)
				{
					reinitialize();
				}
			});
			
			listenEvents <ni.game.based.LevelInitializedEvent>(evt =>
			{
				if (evt.levelObject is RescueTeamBaseLevel)
				{
					reinitialize();

					if (isThereAnItemReadyToBuy())
					{
						ni.ui.windows.notification.AddNotificationIndicatorEvent.fire(UIButtonType.ScienceButton);
					}
				}
			});

			setNewSize();

			var totalCount = AnimatorRegistry.createFromJson <MeshAnimator>(Str.create("trainingcenter.workerscount"));
			var contentActualBack = findChildByNameAndTypeDeep <BaseObject>("itemBack");
			addChild(totalCount, BaseObject.defaultChildPosition, false);
			addTailLayout( new CenterTopLayout(totalCount, contentActualBack, Anchor.BOTTOM, 0, 0.02f));
			
			// The header text must be found before initializeScienceButtons runs, because that
			// method writes the first count into it.
			myTotalCountText = totalCount.findChildByNameAndTypeDeep <TextObjectTMP>("text");
			
			var itemContainer = findChildByNameAndTypeDeep <MeshAnimatorContainer> ("itemContainer");
			itemContainer.ItemName = Str.create("science.content");
			var firstItemBack = itemContainer.addItem ();
			
			initializeScienceButtons(firstItemBack);

			layout();

			mySliderControlNew = BuyItemUtil.createScrollButton (this);
			 base.initialize();
		}
		
		private void reinitialize()
		{
			int boughtCount = 0;
			// updateStatus refreshes each button and returns its state; Bought results are counted
			// against the total number of buttons.
			for (int i = 0; i < myScienceButtons.count(); i++)
			{
				if (myScienceButtons.get(i).updateStatus() == ScienceItemButton.State.Bought)
				{
					boughtCount++;
				}
			}
			myTotalCountText.setText (StringUtils.getStatusString (boughtCount, myScienceButtons.count(), '/', "%researched%", " "), "");
		}
		
		private bool isThereAnItemReadyToBuy()
		{
			bool result = false;
			// Scans all buttons; any one in ReadyToBuy makes the result true.
			for (int i = 0; i < myScienceButtons.count(); i++)
			{
				if (myScienceButtons.get(i).getState() == ScienceItemButton.State.ReadyToBuy)
				{
					result = true;
				}
			}
			return result;
		}

		protected override void onShowWindow()
		{
			reinitialize();
			
			GameContext.windowManager.addWindow (this, WindowType.Form);

			setActive(true);
			// Scrolls back to the top each time the window opens.
			mySliderControlNew.setPercent (0);
		}

		private void setNewSize()
		{
			var backItem = findChildByNameAndTypeDeep <BaseObject> ("itemBack");
				
			backItem.getAlignmentHolder().getWidthCalcVar().setMaxValue (12.8f);
		}
		
		private void initializeScienceButtons(BaseObject content)
		{
			myScienceButtons.clear ();
			int totalBoughtCount = 0;
			// Each ScienceItemButton child of the content item is added to the list, initialized,
			// and counted if it is already bought.
			content.forEachChildren <ScienceItemButton> (scienceButton =>
			{
				myScienceButtons.add (scienceButton);

				scienceButton.initialize (out var state);

				if (state == ScienceItemButton.State.Bought)
				{
					totalBoughtCount++;
				}

				return true;
			});
			
			myTotalCountText.setText (StringUtils.getStatusString (totalBoughtCount, myScienceButtons.count(), '/', "%researched%", " "), "");
		}
	}
}
