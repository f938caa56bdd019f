/*
 * Drives the extras window, whose four tabs (guide, concept art, music, biography) refill one
 * slider grid with different item types and counts. Each tab handler resets the slider, sets grid
 * parameters and wires per-item listeners. Art and music items copy assets to a folder under the
 * user's documents, using paths precomputed into static maps. The music tab keeps state shared by
 * all its rows: the playing track index, a saved progress value, a drag flag and a repeating
 * refresh job. Music playing when the window opens is remembered and replayed when another tab
 * opens or the window hides.
 */
using System.IO;

using UnityEngine;

using ni.game.based;
using ni.utils.str;
using ni.animation;
using ni.animation.mesh;
using ni.ui.controls.scroll;
using ni.ui.alignment;
using ni.ui.controls;
using ni.ui;
using ni.events;

using rescueteam.utils;
using rescueteam.ui.extra;
using ni.ui.levelui;
using ni.utils;
using ni.utils.ui;
using ni.game;

using App;
using Collections;

namespace rescueteam.ui.extra
{
	public abstract class ExtraWindowClass
	{
		static ExtraWindow windowInstance;

		/// <summary>
		/// Builds the window on the first call, parks it with the window manager, centers it and
		/// leaves it inactive until shown; every later call returns that same instance.
		/// </summary>
		public static ExtraWindow getInstance ()
		{
			if (windowInstance == null) {
				windowInstance = build ();
				WindowManager.park (windowInstance);
				LevelUIBase.placeWindowAtCenter (windowInstance, 0f, 0f);
				windowInstance.setActive (false);
			}
			return windowInstance;
		}

		static ExtraWindow build ()
		{
			return AnimatorRegistry.createFromJson<ExtraWindow> (Str.create ("extra.window"));
		}
	}

	public class ExtraWindow : MeshAnimator
	{
		/// <summary>
		/// Static initializers run in textual order, so this path must stay declared above the two
		/// maps below, whose generators read it.
		/// </summary>
		static readonly string EXTRA_CONTENT_SAVES_PATH = getExtraContentSavesPath ();

		static readonly HashMap<Str, string> pathToMusic = generatePathToMusic ();
		static readonly HashMap<Str, string> pathToArt = generatePathToArt ();

		SliderControl mySlider;
		ShowPathWindow myShowPathWindow;

		static readonly Str[] myExtraMusicFileNames = AudioAssets.MusicNames;
		static readonly Str[] myExtraMusicTimes = AudioAssets.MusicTimes;
		static readonly Vector2 singleGuideOffsets = new Vector2 (-0.05f, 0f);
		static readonly Vector2 guideOffsets = new Vector2 (0.04f, -0.2f);
		static readonly Str[] myExtraArtFileNames = AudioAssets.ArtFileNames;
		static readonly Vector2 artOffsets = new Vector2 (0.08f, -0.16f);

		TabButtonControl myGuideTab;
		int myUpdateMusicTimeJob = 0;
		/// <summary>
		/// Progress captured on pause or by each UI refresh; -1 means nothing saved.
		/// </summary>
		float mySavedPercentage = -1;
		/// <summary>
		/// Index of the music row currently playing, or -1 when no extra track is playing.
		/// </summary>
		int myPlayedTrackID = -1;
		/// <summary>
		/// While true, the refresh job leaves the progress bar alone so it does not jump under the
		/// user's drag.
		/// </summary>
		bool isMusicScrollButtonDraging = false;
		/// <summary>
		/// Music that was playing when the window opened; restoreMusic replays it.
		/// </summary>
		Str mySavedMusicName;
		
		static string getExtraContentSavesPath ()
		{
			// Documents folder with backslashes turned into forward slashes, then /My Games/, the
			// company name and the product name with ':' replaced by '.', since a colon is not
			// allowed in Windows folder names.
			return StringUtils.createString(
				System.Environment.GetFolderPath (System.Environment.SpecialFolder.MyDocuments).Replace ("\\", "/"),
				"/My Games/", GameContext.COMPANY_NAME, "/", GameContext.PRODUCT_NAME.Replace (":", "."));
		}

		public override void onObjectCreated ()
		{
			base.onObjectCreated ();

			myShowPathWindow = ShowPathWindowClass.getInstance ();

			BuyItemUtil.setWindowName (this, "%extra_content%");

			mySlider = findChildByNameAndTypeDeep<SliderControl> ("sliderControl");

			ButtonControl backButton = (ButtonControl)findChildByHierarchyPath ("backButtonItem/button");
			backButton.setListener (evt => {
				GameContext.eventRouter.fireEvent (new WindowSoundEvent ());
				hideWindow ();
			});

			//добавляем кнопки 3x табов
			MeshAnimator tabs3xContainer = AnimatorRegistry.createFromJson<MeshAnimator> (Str.create ("three.tabs"));			
			// The tab strip is added to the top-right holder and pinned to its left-top corner.
			NIContainer tabButtonHolder = findChildByNameAndTypeDeep<NIContainer> ("rightTopContainer");
			tabButtonHolder.addChild (tabs3xContainer);
			tabs3xContainer.addLayout (new LeftTopLayout (tabs3xContainer, tabButtonHolder, Anchor.LEFT_TOP, 0, 0));

			TabButtonContainer tabButton3Container = tabs3xContainer.findChildByNameAndTypeDeep<TabButtonContainer> ("tabContainer");
			myGuideTab = AnimatorRegistry.createFromJson<TabButtonControl> (Str.create ("normal.tabcontrol"));
			TabButtonControl myConceptArtTab = AnimatorRegistry.createFromJson<TabButtonControl> (Str.create ("horizontal.tabcontrol"));
			TabButtonControl myMusicTab = AnimatorRegistry.createFromJson<TabButtonControl> (Str.create ("horizontal.tabcontrol"));
			TabButtonControl myBiographyTab = AnimatorRegistry.createFromJson<TabButtonControl> (Str.create ("fliped.tabcontrol"));

			tabButton3Container.insertItem (myGuideTab);
			tabButton3Container.insertItem (myConceptArtTab);
			tabButton3Container.insertItem (myMusicTab);
			tabButton3Container.insertItem (myBiographyTab);

			// Indices follow the insertion order above: 0 guide, 1 concept art, 2 music, 3
			// biography, each bound to its handler and a localized label key.
			tabButton3Container.initializeItemByIndex (0, openGuideCategory, Str.create ("%guide_btn%"));
			tabButton3Container.initializeItemByIndex (1, openConceptArtCategory, Str.create ("%art%"));
			tabButton3Container.initializeItemByIndex (2, openMusicCategory, Str.create ("%music%"));
			tabButton3Container.initializeItemByIndex (3, openBiographyCategory, Str.create ("%biography%"));

			//добавляем подложку
			NIContainer scrollContainer = findChildByNameAndTypeDeep<NIContainer> ("verticalScrollContainer");
			float contWinHeight = scrollContainer.getWindowHeight ();
			MeshAnimator verticalScroll = AnimatorRegistry.createFromJson<MeshAnimator> (Str.create ("vertical.scroll"));
			scrollContainer.addChild (verticalScroll);
			verticalScroll.addLayout (new LeftTopLayout (verticalScroll, scrollContainer, Anchor.LEFT_TOP, 0, 0));
			ni.utils.calc.CalcVar backRightHeight = verticalScroll.getAlignmentHolder ().getHeightCalcVar ();
			// The scroll background's height, minimum included, is set to the container's height
			// so it cannot shrink below it.
			backRightHeight.setMinValue (contWinHeight);
			backRightHeight.setValue (contWinHeight);

			ni.utils.calc.CalcVar backWidth = findChildByNameAndTypeDeep<MeshAnimator> ("back").getAlignmentHolder ().getWidthCalcVar ();
			// The back panel is widened by 0.42 over its laid-out width, again as both minimum and
			// value.
			float backW = backWidth.getValue () + 0.42f;
			backWidth.setMinValue (backW);
			backWidth.setValue (backW);

			ScrollMeshControl childScroll = mySlider.findChildByNameAndTypeDeep<ScrollMeshControl> ("Scroll");

			layout ();
			childScroll.initButton ();
		}

		/// <summary>
		/// Fills the given slider with one SingleGuideItemControl showing biography itemID; the
		/// item callback initializes it and then sets the grid row height to the item's resulting
		/// height, so long text gets a row tall enough to scroll through.
		/// </summary>
		public static void showBiography (int itemID, SliderControl sliderControl)
		{
			sliderControl.resetContent ();
			IGridLayoutControl layoutControl = sliderControl.getContentContainer ();
			
			layoutControl.setGridItemType (typeof (SingleGuideItemControl));
			layoutControl.setParameters (1, 0, 0f, 0f, singleGuideOffsets);
			
			layoutControl.setup (1, (id, control) => {}, (item) => {
				SingleGuideItemControl singleItem = (SingleGuideItemControl)item;
				singleItem.initializeBiography (itemID);

				layoutControl.setItemHeight (item.getWindowHeight ());
			});

			sliderControl.setWheelEnabled (true);
		}

		/// <summary>
		/// Same as showBiography, but the single item is initialized with the guide for
		/// levelNumber.
		/// </summary>
		public static void showGuideForLevel (int levelNumber, SliderControl sliderControl)
		{
			sliderControl.resetContent ();
			IGridLayoutControl layoutControl = sliderControl.getContentContainer ();
			
			layoutControl.setGridItemType (typeof (SingleGuideItemControl));
			layoutControl.setParameters (1, 0, 0f, 0f, singleGuideOffsets);
			
			layoutControl.setup (1, (id, control) => {}, (item) => {
				SingleGuideItemControl singleItem = (SingleGuideItemControl)item;
				singleItem.initialize (levelNumber);

				layoutControl.setItemHeight (item.getWindowHeight ());
			});

			sliderControl.setWheelEnabled (true);
		}

		void openGuideCategory ()
		{
			mySlider.resetContent ();

			restoreMusic ();

			IGridLayoutControl contentContainer = mySlider.getContentContainer ();

			contentContainer.setGridItemType (typeof (GuideItemControl));
			contentContainer.setParameters (3, 0, -0.08f, 0.1f, guideOffsets);
			// One item per level and extra level plus one more; with 20 levels and 5 extra levels
			// that is 26 items, ids 0 to 25, each passed to GuideItemControl.initialize.
			contentContainer.setup ((uint)(ConfigConstants.LevelsNumber () + ConfigConstants.ExtraLevelsNumber () + 1), (id, control) => {
				((GuideItemControl)control).initialize (id);
			});
		}

		void openBiographyCategory ()
		{
			mySlider.resetContent ();

			restoreMusic ();

			IGridLayoutControl contentContainer = mySlider.getContentContainer ();

			contentContainer.setGridItemType (typeof (BiographyItemControl));
			contentContainer.setParameters (2, 0, 1.76f, 1.3f, new Vector2 (0.66f, -0.48f));
			contentContainer.setItemHeight (3.18f);
			// Nine items with ids 0 to 8, passed on as 1 to 9, so biography ids and their button
			// resources start at 1.
			contentContainer.setup (9, (id, control) => {
				((BiographyItemControl)control).initialize (id + 1);
			});
		}

		void openConceptArtCategory ()
		{
			mySlider.resetContent ();

			restoreMusic ();

			IGridLayoutControl contentContainer = mySlider.getContentContainer ();

			contentContainer.setGridItemType (typeof (ArtItemControl));
			contentContainer.setParameters (2, 0, 0.64f, 0.44f, artOffsets);
			contentContainer.setup ((uint)(myExtraArtFileNames.Length), (id, control) => {
				ArtItemControl item = (ArtItemControl)control;
				
				Str fileName = myExtraArtFileNames [id];

				ButtonControl openArtWindowButton = item.OpenArtWindowButton;
				// Button art names are 1-based: item id 0 loads the resource ending in 1.
				openArtWindowButton.reloadFromResource (Str.create ("rtuismextraart" + (id + 1).ToString ()));

				correctStencilMask (openArtWindowButton);

				openArtWindowButton.setBubbleListener (EventDispatcher._leftClickEvent, btn => {
					
					ArtViewWindowClass.build ().showArt (Str.create (StringUtils.createString ("Extra/Textures/ArtBig/", ConfigConstants.Locale ().String, "/", myExtraArtFileNames [id].String)), () => {
						if (openArtWindowButton != null)
						{
							openArtWindowButton.setState (NIButtonStates.up);
						}
					});
				});
				
				ButtonControl saveArtButton = item.SaveButton;
				if (saveArtButton != null)
				{
					saveArtButton.setBubbleListener (EventDispatcher._leftClickEvent, btn =>
					{
						// The saves folder is created on demand before each copy.
						if (!Directory.Exists (EXTRA_CONTENT_SAVES_PATH))
						{
							Directory.CreateDirectory (EXTRA_CONTENT_SAVES_PATH);
						}
						
						GameContext.resourceManager.SaveJpg (Str.create (StringUtils.createString ("Extra/Textures/ArtBig/", ConfigConstants.Locale ().String, "/", fileName.String)), pathToArt[fileName]);

						// The first {} in the localized message is replaced with the target path,
						// then the path window is shown.
						myShowPathWindow.setPath (StringUtils.replaceFirst (GameContext.locale.Resolve("%extra_art_saved_to%"), "{}", pathToArt[fileName]));
						myShowPathWindow.showWindow ();
					});
				}
			});
		}

		/// <summary>
		/// Sets the stencil test to compare-equal with mask 255 and calls updateShader so the new
		/// values take effect on the rendered mesh.
		/// </summary>
		static void correctStencilMask (BaseObject meshAnimator)
		{
			meshAnimator.stencilMask = 255;
			meshAnimator.stencilComp = (int) UnityEngine.Rendering.CompareFunction.Equal;
			meshAnimator.updateShader ();
		}

		/// <summary>
		/// Maps each music file name to &lt;saves folder&gt;/&lt;resolved product name with ':' as
		/// '.'&gt; &lt;localized track title&gt;.mp3, the title coming from the key MUSIC_FILE_
		/// plus the file name.
		/// </summary>
		static HashMap<Str, string> generatePathToMusic ()
		{
			HashMap<Str, string> pathToMusic = new HashMap<Str, string> (false, "");

			Str[] musicFileNames = AudioAssets.MusicNames;
			for (int i = musicFileNames.Length - 1; i >= 0; i--)
			{
				Str fileName = musicFileNames [i];
				string path = StringUtils.createString (EXTRA_CONTENT_SAVES_PATH, "/",
					                     GameContext.locale.Resolve("%ProductName%").Replace (":", "."), " ",
					                     GameContext.locale.GetString(StringUtils.asLocalizationKey ("MUSIC_FILE_" + fileName.String)),
					                     ".mp3");

				pathToMusic.Put (fileName, path);
			}

			return pathToMusic;
		}

		/// <summary>
		/// Same scheme as the music map, but the file name itself serves as the title and .jpg is
		/// appended.
		/// </summary>
		static HashMap<Str, string> generatePathToArt ()
		{
			HashMap<Str, string> pathToArt = new HashMap<Str, string> (false, "");

			Str[] artFileNames = AudioAssets.ArtFileNames;
			
			for (int i = artFileNames.Length - 1; i >= 0; i--)
			{
				Str fileName = artFileNames [i];
				string path = StringUtils.createString (EXTRA_CONTENT_SAVES_PATH, "/",
					                     GameContext.locale.Resolve("%ProductName%").Replace (":", "."), " ", 
					                     fileName.String,
					                     ".jpg");

				pathToArt.Put (fileName, path);
			}

			return pathToArt;
		}

		void openMusicCategory ()
		{
			mySlider.resetContent ();
			IGridLayoutControl contentContainer = mySlider.getContentContainer ();
			
			contentContainer.setGridItemType (typeof (MusicItemControl));
			contentContainer.setParameters (1, 0, 0, -0.21f, new Vector2 ());
			contentContainer.setup ((uint)myExtraMusicFileNames.Length, (id, control) => {
				MusicItemControl item = (MusicItemControl)control;
				// Each row's duration text comes from the MusicTimes entry at the same index as
				// its file name.
				item.setMusicDelayText (myExtraMusicTimes [id].String);
				
				MeshAnimator scrollBack = item.ScrollBack;
				ProgressBarCompositeAnimator progressBar = item.ProgressBar;
				ButtonControl scrollButton = item.ScrollButton;

				// Dragging moves the bar without seeking and raises the drag flag; releasing
				// clears the flag and seeks the music to the bar's value.
				UIUtils.enableHorizontalButtonMoving (scrollButton, scrollBack, value => { 
					progressBar.setValue (value, false);

					isMusicScrollButtonDraging = true;
				}, () => {
					isMusicScrollButtonDraging = false;

					GameContext.audioManager.SetMusicProgress (progressBar.getValue ());
				});

				// Keeps the scroll button in step with the bar: value 0.25 with a finish position
				// of 2 puts the button at x 0.5.
				progressBar.setListener (value => {
					scrollButton.setControlX (item.ButtonFinishPosition * value);
				});

				Str fileName = myExtraMusicFileNames [id];
				Str locKey = StringUtils.asLocalizationKey ("MUSIC_FILE_" + fileName);
				item.setMusicName (locKey.String);

				item.SaveButton.setBubbleListener (EventDispatcher._leftClickEvent, click => {
					if (!Directory.Exists (EXTRA_CONTENT_SAVES_PATH))
					{
						Directory.CreateDirectory (EXTRA_CONTENT_SAVES_PATH);
					}
					GameContext.resourceManager.SaveTextAsset(Str.create("Extra/Audio/Bin/" + fileName), pathToMusic[fileName]);
					
					myShowPathWindow.setPath (StringUtils.replaceFirst (GameContext.locale.Resolve("%extra_music_saved_to%"), "{}", pathToMusic[fileName]));
					myShowPathWindow.showWindow ();
				});

				item.PlayButton.setBubbleListener (EventDispatcher._leftClickEvent, click => {
					// A row showing pause is the playing one, so the click pauses: progress is
					// saved, music stops and the refresh job is cancelled.
					if (item.isPauseButton ()) {
						item.showPlayButton ();

						mySavedPercentage = GameContext.audioManager.MusicProgress();
						GameContext.audioManager.StopMusic(false);
						stopUpdatingMusicTime ();
					} else {
						item.showPauseButton ();

						int oldTrackID = myPlayedTrackID;
						// Switching to another track rewinds to the start; clicking the same track
						// again leaves the progress as it is.
						if (oldTrackID != id) {
							GameContext.audioManager.SetMusicProgress(0f);
						}
						GameContext.audioManager.PlayMusic(myExtraMusicFileNames [id], false);
						
						myPlayedTrackID = id;
						// Both rows are redrawn: the new one shows pause and an active scroll
						// button, the old one goes back to play with an empty bar; rows out of
						// view come back null and resetMusicItem skips them.
						resetMusicItem (myPlayedTrackID, contentContainer.getVisibleItemView (myPlayedTrackID));

						if (oldTrackID != -1) {
							resetMusicItem (oldTrackID, contentContainer.getVisibleItemView (oldTrackID));
						}

						stopUpdatingMusicTime ();
						// Repeating job with interval 200 that refreshes the playing row while it
						// is visible and, once the music stops by itself, clears the playing
						// state, redraws the row and cancels itself.
						myUpdateMusicTimeJob = GameContext.jobProcessor.Schedule (200, () => {
							if (myPlayedTrackID != -1) {
								MusicItemControl musicItem = (MusicItemControl)contentContainer.getVisibleItemView (myPlayedTrackID);
								if (musicItem != null) {
									updatePlayingItemUI (musicItem);
								}

								if (!GameContext.audioManager.IsMusicPlaying()) {
									mySavedPercentage = -1;
									int trackID = myPlayedTrackID;
									GameContext.audioManager.StopMusic(false);
									myPlayedTrackID = -1;

									resetMusicItem (trackID, contentContainer.getVisibleItemView (trackID));
									stopUpdatingMusicTime ();
								}
							}
						}, "UpdateMusicTimeJob", true, 0, null);
					}
				});

				resetMusicItem (id, item);
			});
		}

		void stopUpdatingMusicTime ()
		{
			// 0 means no job; the id is cleared after cancelling so a second call does nothing.
			if (myUpdateMusicTimeJob > 0)
			{
				GameContext.jobProcessor.Cancel (myUpdateMusicTimeJob);
				myUpdateMusicTimeJob = 0;
			}
		}

		void updatePlayingItemUI (MusicItemControl musicItem, float setPercentage = -1)
		{
			ProgressBarCompositeAnimator progressBar = musicItem.ProgressBar;

			float percentage = GameContext.audioManager.MusicProgress();
			// Only a positive setPercentage overrides the live progress, so -1 and 0 both fall
			// back to the audio manager's value; the result is saved either way.
			if (setPercentage > 0) {
				percentage = setPercentage;
			}
			mySavedPercentage = percentage;

			if (!isMusicScrollButtonDraging) {
				progressBar.setValue (percentage, false);
			}

			// Elapsed time is length times progress: a 180-second track at 0.5 shows 90 seconds as
			// MM:SS.
			musicItem.setMusicTime (StringUtils.secondsToMMSSTimeString ((int)(GameContext.audioManager.MusicLength() * percentage)));
		}

		void resetMusicItem (int id, IWindowControl item)
		{
			MusicItemControl musicItem = (MusicItemControl)item;
			if (musicItem != null) {
				// Time text is reset for every row; for the playing row updatePlayingItemUI then
				// overwrites it.
				musicItem.setMusicTime ("00:00");
				ProgressBarCompositeAnimator progressBar = musicItem.ProgressBar;
				ButtonControl scrollButton = musicItem.ScrollButton;

				if (id != myPlayedTrackID) {
					musicItem.showPlayButton ();
					progressBar.setValue (0);

					scrollButton.setActive (false);
				} else {
					// When music is not playing, the saved percentage is passed so the bar shows
					// where it was paused; a saved -1 still falls back to live progress.
					updatePlayingItemUI (musicItem, !GameContext.audioManager.IsMusicPlaying() ? mySavedPercentage : -1);
					musicItem.showPauseButton ();

					scrollButton.setActive (true);
				}
			}
		}

		protected override void onShowWindow ()
		{
			base.onShowWindow ();

			// The window always opens on the guide tab.
			myGuideTab.selectTab ();
			GameContext.windowManager.addWindow (this, WindowType.SystemModal);

			setActive (true);
			GameContext.windowManager.createHideScreen (this);

			// Captured at each show, before any extra track plays, so restoreMusic can return to
			// it.
			mySavedMusicName = GameContext.audioManager.CurrentMusicName();
		}

		protected override void onHideWindow ()
		{
			base.onHideWindow ();

			GameContext.windowManager.removeWindow (this);
			setActive (false);

			restoreMusic ();

			myShowPathWindow.hideWindow ();
			
			WindowManager.disableHideScreen (this);
		}

		void restoreMusic ()
		{
			// With no saved name nothing is replayed, but the played track and refresh job are
			// cleared regardless.
			if (!Str.isNullOrEmpty(mySavedMusicName)) {
				GameContext.audioManager.PlayMusic(mySavedMusicName, true);
			}

			myPlayedTrackID = -1;
			stopUpdatingMusicTime ();
		}
	}
}
