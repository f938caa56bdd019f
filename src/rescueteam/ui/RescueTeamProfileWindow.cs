/*
 * Hosts the profile window with two tabs: the existing-profiles list and the create-profile form.
 * initialize binds each tab to its content, refreshes that content when the tab is clicked, and
 * sets what each content's closed delegate does. Without users, the tab bar is hidden, only the
 * create form is shown, and a successful creation closes the window. With users, confirming a
 * profile closes the window, and creating one returns to the refreshed list.
 */
using System;
using ni.game;
using ni.animation;
using ni.ui;
using ni.game.based;
using ni.ui.levelui;
using ni.ui.controls;
using ni.animation.mesh;
using ni.events;
using App;

using Type = System.Type;
using ni.ui.controls.scroll;
using ni.core;
using ni.utils.str;
using rescueteam.utils;

namespace rescueteam.ui
{
	public class RescueTeamProfileWindow : MeshAnimator
	{
		private RescueTeamCreatePlayerContent myCreatePlayerContent;
		private RescueTeamChangePlayerContent myChangePlayerContent;
		private BaseObject myTabsContainer;

		private TabButtonControl myUsersTab;
		private TabButtonControl myCreateUserTab;
		private TabButtonControl myCurrentTab;

		public override void onObjectCreated()
		{
			base.onObjectCreated();

			BuyItemUtil.setWindowName(this, "%profile_btn%");

			myChangePlayerContent = this.findChildByNameAndTypeDeep<RescueTeamChangePlayerContent>("changePlayerContent");
			myCreatePlayerContent = this.findChildByNameAndTypeDeep<RescueTeamCreatePlayerContent>("createPlayerContent");

			myTabsContainer = this.findChildByNameAndTypeDeep<BaseObject>("twoTabs");

			myUsersTab = myTabsContainer.findChildByNameAndTypeDeep<TabButtonControl>("tab1");
			myUsersTab.Text.setText("%allUsersTitle%");
			myCreateUserTab = myTabsContainer.findChildByNameAndTypeDeep<TabButtonControl>("tab2");
			myCreateUserTab.Text.setText("%newUserTitle%");
		}

		public void initialize(bool hasUsers)
		{
			// The create form starts hidden. The users tab is selected first, then replaced by the
			// create tab when there are no users.
			myCreatePlayerContent.setActive(false);
			myUsersTab.setTabButtonListener(() =>
			{
				myChangePlayerContent.initialize();
				selectTab(myUsersTab);
			});
			myUsersTab.setContainer(myChangePlayerContent);
			selectTab(myUsersTab);

			myCreateUserTab.setContainer(myCreatePlayerContent);
			// The create form is initialized here as well as on each tab click, so its field and
			// hint start from defaults.
			myCreatePlayerContent.initialize();
			myCreateUserTab.setTabButtonListener(() =>
			{
				myCreatePlayerContent.initialize();
				selectTab(myCreateUserTab);
			});

			if (!hasUsers)
			{
				myChangePlayerContent.initialize();

				myCreatePlayerContent.setClosedDelegate(() =>
				{
					GameContext.eventRouter.fireEvent<WindowSoundEvent>(new WindowSoundEvent());

					// The hide screen is disabled before destroy, when a profile has been chosen
					// or the first one created.
					WindowManager.disableHideScreen(this);

					destroy();
				});
				myTabsContainer.setActive(false);
				selectTab(myCreateUserTab);
			}
			else
			{
				myTabsContainer.setActive(true);
				myChangePlayerContent.setClosedDelegate(() =>
				{
					GameContext.eventRouter.fireEvent<WindowSoundEvent>(new WindowSoundEvent());

					WindowManager.disableHideScreen(this);

					destroy();
				});


				// initialize content
				myChangePlayerContent.initialize();

				myCreatePlayerContent.setClosedDelegate(() =>
				{
					myChangePlayerContent.initialize();
					selectTab(myUsersTab);
				});
			}

			layout();
		}

		/// <summary>
		/// Disables the previously selected tab before enabling the new one, so only one tab is
		/// active. myCurrentTab is kept across initialize calls, so a reused window also clears its
		/// old tab.
		/// </summary>
		private void selectTab(TabButtonControl tab)
		{
			if (myCurrentTab != null)
			{
				myCurrentTab.disableTab();
			}
			tab.enableTab();

			myCurrentTab = tab;
		}
	}
}
