/*
 * Lists the saved player profiles with the current player pinned as the first row, and lets the
 * user pick another profile to switch to or delete. Layout row 0 is always the current player, and
 * the other rows are mapped to profile indices around it by the two index helpers.
 * mySelectedPlayerIndex holds the highlighted profile and is reset to the current player whenever
 * initialize rebuilds the list. initialize is called on creation, on ProfileChangedEvent, when the
 * window returns to the top, and after a delete or cancel.
 */
using System;
using ni.ui.controls.scroll;
using ni.utils.str;
using ni.ui.controls;
using ni.game;
using ni.animation;
using ni.ui;
using ni.game.based;
using ni.ui.levelui;
using ni.utils.calc;
using ni.ui.alignment;
using ni.core;
using ni.animation.mesh;
using ni.tween;
using ni.utils.math;
using ni.game.based.text;
using ni.utils;
using ni.events;
using App;
using App.Processing;
using Events;

using Type = System.Type;

namespace rescueteam.ui
{
	public class RescueTeamChangePlayerContent : MeshAnimator
	{
		private IGridLayoutControl myContent;
		private SliderControl mySliderControl;

		private ActionHandler myClosedDelegate = null;

		private ButtonControl myDeletePlayerButton;

		/// <summary>
		/// -1 means nothing is selected, and both the select and delete buttons ignore clicks while
		/// the value is negative.
		/// </summary>
		private int mySelectedPlayerIndex = -1;

		private float myPlayerNameItemGap = 0.05f;

		public void setClosedDelegate(ActionHandler closedDelegate)
		{
			myClosedDelegate = closedDelegate;
		}

		public override void onObjectCreated()
		{
			base.onObjectCreated();

			TextObjectTMP txt = findChildByHierarchyPath("title/text") as TextObjectTMP;
			if (txt != null)
			{
				txt.setText("%userProfilesTitle%");
			}

			mySliderControl = this.findChildByNameAndTypeDeep<SliderControl>("sliderControl");
			myContent = mySliderControl.getContentContainer();

			myContent.setParameters(1, 0, 0, myPlayerNameItemGap, UnityEngine.Vector2.zero);

			ButtonControl selectPlayerButton = findChildByHierarchyPath("selectPlayerButton/button") as ButtonControl;
			if (selectPlayerButton != null)
			{
				selectPlayerButton.setText("text", "%select_btn%");
				selectPlayerButton.addListener((ButtonBaseControl btn) =>
				{
					// Switching happens only when there is a selection, and the closed delegate
					// runs after tryToChangePlayer.
					if (mySelectedPlayerIndex >= 0)
					{
						BaseBootManager.tryToChangePlayer(mySelectedPlayerIndex);
						if (myClosedDelegate != null)
						{
							myClosedDelegate();
						}
					}
				});
			}

			myDeletePlayerButton = findChildByHierarchyPath("deletePlayerButton/button") as ButtonControl;
			if (myDeletePlayerButton != null)
			{
				myDeletePlayerButton.setText("text", "%delete_btn%");
				myDeletePlayerButton.setListener((ButtonBaseControl btn) =>
				{
					if (mySelectedPlayerIndex >= 0)
					{
						// Deletion needs at least two profiles; with only one, an info window is
						// shown instead. initialize disables the button in the same case.
						if (GameContext.userProfile.GetUserCount() > 1)
						{
							ConfirmationWindowBase confirmationWindow = ConfirmationWindowClass<RescueTeamConfirmationWindow>.create(null);
							confirmationWindow.setDescription("%DELETE_PLAYER?%");
							confirmationWindow.setTitleText("%deleteProfile%");
							confirmationWindow.setCancelButtonText("%CANCEL_BTN%");
							confirmationWindow.setAcceptButtonText("%DELETE_BTN%");
							confirmationWindow.setActionDelegate(() =>
							{
								// After deletion the selection falls back to profile 0, because
								// the deleted index may now point past the end or at a different
								// profile. destroy() runs no closed delegate, so the list is
								// rebuilt here for the new profile count and current player.
								GameContext.userProfile.DeleteUser(mySelectedPlayerIndex);
								BaseBootManager.tryToChangePlayer(0);
								initialize();
								confirmationWindow.destroy();
							});
							// Cancel closes the confirmation through its closed delegate, which
							// rebuilds the list.
							confirmationWindow.setClosedDelegate(initialize);
						}
						else
						{
							GameContext.GetBootManager().createInfoWindow().setTitleText("%UNABLE_TO_DELETE_SINGLE_PROFILE%");
						}
					}
				});
			}

			this.listenEvents<ProfileChangedEvent>(evt =>
			{
				initialize();
			});

			NIContainer scrContainer = this.findChildByNameAndTypeDeep<NIContainer>("verticalScrollContainer");
			float containerHeight = scrContainer.getWindowHeight();

			// The background scroll strip is created from the "vertical.scroll" template and
			// anchored to the top-left of the scroll container. Its height is then set to the
			// container's height.
			MeshAnimator bcgScrollAnimator = AnimatorRegistry.createFromJson<MeshAnimator>(ni.utils.str.Str.create("vertical.scroll"), false);
			scrContainer.addChild(bcgScrollAnimator);
			scrContainer.addLayout(new LeftTopLayout(bcgScrollAnimator, scrContainer, Anchor.LEFT_TOP));
			CalcVar height = bcgScrollAnimator.getAlignmentHolder().getHeightCalcVar();
			height.setMinValue(containerHeight); // что бы при добавлении пользователей полоска не растягивалсь
			height.setValue(containerHeight);

			// The list is built before layout so that layout measures the real rows.
			initialize();

			layout();

			mySliderControl.findChildByNameAndTypeDeep<ScrollMeshControl>("Scroll").initButton();
		}

		public override void onWindowOnTopEvent()
		{
			initialize();
		}

		public void initialize()
		{
			// Every rebuild resets the selection to the current player, so a choice that was not
			// confirmed is lost.
			mySelectedPlayerIndex = GameContext.userProfile.GetCurrentUserIndex();

			mySliderControl.resetContent();

			int itemsCount = GameContext.userProfile.GetUserCount();

			myDeletePlayerButton.setButtonEnabled(itemsCount > 1, true);

			// передаем количество ячеек, колбэк, устанавливающий поля, задаём позицию
			myContent.setup((uint)itemsCount, (id, control) =>
			{
				ProfileItemControl item = (ProfileItemControl)control;
				setupItem(item, id);
			});
		}

		private void setupItem(ProfileItemControl item, int id)
		{
			int playerIndex = getPlayerIndexByLayoutItemId(id); // 0 is current player

			TabButtonControl playerButton = item.PlayerButton;

			CheckboxControl playerStatus = item.IsSelectedCheckbox;
			// Only the first row, the current player, shows a checked checkbox. The checkbox is
			// hidden on all other rows.
			if (id == 0) // current player
			{
				playerStatus.setChecked(true);
				playerStatus.setActive(true);
			}
			else
			{
				playerStatus.setActive(false);
			}

			item.CompletingPercent.setTextAsIs(getCompletingPercent(playerIndex)); // 0 - 1
			item.PlayerName.setTextAsIs(GameContext.userProfile.GetUserName(playerIndex));

			// select
			if (playerIndex == mySelectedPlayerIndex)
			{
				playerButton.enableTab();
			}
			else
			{
				playerButton.disableTab();
			}

			// A click removes the highlight from the previously selected row, but only if
			// getVisibleItemView returns a view for it. It then highlights this row and stores its
			// profile index as the selection.
			playerButton.setListener((btn) =>
			{
				ProfileItemControl selectedItem = (ProfileItemControl)myContent.getVisibleItemView(getLayoutItemIdByPlayerIndex(mySelectedPlayerIndex));
				if (selectedItem != null)
				{
					((TabButtonControl)selectedItem.getItem()).disableTab();
				}
				
				playerButton.enableTab();

				mySelectedPlayerIndex = playerIndex;
			});
		}

		private string getCompletingPercent(int playerIndex)
		{
			return StringUtils.floatToPercentString(GameContext.userProfile.GetProfileCompletion(playerIndex));
		}

		/// <summary>
		/// Maps a layout row to a profile index. For example, with current index 2 and four
		/// profiles: row 0 gives 2, row 1 gives 0, row 2 gives 1 and row 3 gives 3.
		/// </summary>
		private int getPlayerIndexByLayoutItemId(int id)
		{
			if (id == 0)
			{
				return GameContext.userProfile.GetCurrentUserIndex();
			}

			int divider = GameContext.userProfile.GetCurrentUserIndex();
			return id <= divider ? id - 1 : id;
		}

		/// <summary>
		/// Inverse of getPlayerIndexByLayoutItemId. With current index 2: profile 2 gives row 0,
		/// profile 0 gives row 1, profile 1 gives row 2 and profile 3 gives row 3.
		/// </summary>
		private int getLayoutItemIdByPlayerIndex(int playerIndex)
		{
			if (playerIndex == GameContext.userProfile.GetCurrentUserIndex())
			{
				return 0;
			}

			return playerIndex > GameContext.userProfile.GetCurrentUserIndex() ? playerIndex : playerIndex + 1;
		}
	}
}
