/*
 * Drives the main base level. It reports itself ready at once, saves the user profile at
 * checkpoints, and on load wires up the start of gameplay, ambient birds, resource counters,
 * tutorial hooks and sound cues. onLoaded resets the worker and character speed coefficients and
 * blocks profile saving. Outside editor mode it then runs the level foreword, whose completion
 * either invokes a stored briefing callback or schedules startGamePlay. A destroy handler stops
 * achievement listening, deactivates the birds, resets building creation and hides the base UI,
 * and it saves progress when the level is left uncompleted. Each update moves the building being
 * placed, if there is one.
 */
using App;
using App.Processing;
using Collections;
using Core;
using ni.events;
using ni.game.based;
using ni.game.gameresources.events;
using ni.serialization;
using ni.game;
using ni.game.units;
using ni.utils.debug;
using UnityEngine;
using ni.utils.calc;
using ni.manuscript;
using ni.game.logic;
using rescueteam.ui;
using rescueteam.events;
using ni.game.logic.workqueue;
using ni.game.achievements;
using ni.utils.math;
using ni.utils.str;
using ni.utils;
using Entity = Core.Entity;

namespace rescueteam
{
	public class RescueTeamBaseLevel : EELevelObject
	{
		public override bool isReadyToStart()
		{
			return true;
		}

		public override bool isPauseListenerAlive()
		{
			return true;
		}

		public override void prepareForEditor(int xSize, int ySize)
		{
			this.prepareStructure();
		}

		/// <summary>
		/// Cancels any building still being placed, lifts the save block set in onLoaded, saves the
		/// profile, and only then runs the base checkpoint logic.
		/// </summary>
		public override void saveCheckPoint(ActionHandler afterSaveDelegate = null)
		{
			RescueTeamBuildingCreationManager.cancelCreating(false);
			GameContext.userProfile.SetSaveBlocked(false);
			GameContext.userProfile.SaveProfile(false);
			base.saveCheckPoint(afterSaveDelegate);
		}

		/// <summary>
		/// Returns null when the LoadSavedMainBase debug flag is false. The flag is read with true
		/// as its default, so saved level data is loaded unless the flag is explicitly turned off.
		/// </summary>
		protected override string getSavedLvl()
		{
			if (DebugConfig.getBool("LoadSavedMainBase", true))
			{
				return GameContext.userProfile.LoadLevelData(this.getLevelNum());
			}
			return null;
		}

		public override void onObjectCreated()
		{
			base.onObjectCreated();
			base.name = this.getWindowName().ToString();
		}

		/// <summary>
		/// Empty body, so this level does nothing at the first-click step.
		/// </summary>
		protected override void waitFirstClick()
		{
		}

		public override void onLoaded()
		{
			// Cancels every pending path-finding job whenever a LevelUnLoadedEvent arrives.
			GameContext.eventRouter.registerListener<LevelUnLoadedEvent>(delegate (LevelUnLoadedEvent evt)
			{
				GameContext.pathFinder.cancelAllJobs();
			});
			// Outside editor mode, lifts the level-logic pause once initialization finishes.
			base.listenEvents<LevelInitializedEvent>(delegate (LevelInitializedEvent evt)
			{
				if (!GameContext.EditorMode)
				{
					TimeManager.SetPauseByLevelLogic(false);
				}
			});
			// These coefficients are static on EELevelObject, so they are reset to 1 on every load
			// to keep values from an earlier level from carrying over.
			EELevelObject.myWorkerRunSpeedCoeff = 1f;
			EELevelObject.myWorkerJobSpeedCoeff = 1f;
			EELevelObject.myCharacterRunSpeedCoeff = 1f;
			EELevelObject.myCharacterJobSpeedCoeff = 1f;
			base.onLoaded();
			// Saving stays blocked from here until saveCheckPoint unblocks it.
			GameContext.userProfile.SetSaveBlocked(true);
			base.enableDD(true);
			if (!GameContext.EditorMode)
			{
				// Both flags are cleared on load. IsGamePlayStarted goes back to 1 only in
				// startGamePlay.
				GameContext.logicManager.getVariable(SystemStrings.str_IsTutorialActive, 0f).setValue(0);
				GameContext.logicManager.setVariableValue(SystemStrings.str_IsGamePlayStarted, 0);
				GameContext.GetBootManager().processForeword(this.myLevelName, delegate ()
				{
					// A stored briefing callback is cleared before it is invoked, so it runs only
					// once. When it runs, the scheduled gameplay start below is skipped.
					JobCallback briefingCompletedDelegate = GameContext.GetBootManager().getBriefingCompletedDelegate();
					if (briefingCompletedDelegate != null)
					{
						JobCallback function = briefingCompletedDelegate;
						GameContext.GetBootManager().setBriefingCompletedDelegate(null);
						function();
					}
					else
					{
						// Starts achievement listening and gameplay after a delay of 100 in the
						// job processor's units. The destroy handler cancels this job so it cannot
						// fire after the level is gone.
						int functionJob = GameContext.jobProcessor.Schedule(100L, delegate ()
						{
							AchieveManager.startListen(base.getLevelNum());
							this.startGamePlay();
						}, "gameplay:started");
						base.addDestroyHandler(new HookHandler(delegate ()
						{
							GameContext.jobProcessor.Cancel(functionJob);
						}));
					}
				});
				// The bird holders are static: each is created and set up once per process, then
				// activated on every load and deactivated on destroy.
				if (RescueTeamBaseLevel.myEagleHolder == null)
				{
					RescueTeamBaseLevel.myEagleHolder = new BirdsHolder();
					RescueTeamBaseLevel.myEagleHolder.setup(Str.create("eagle"), SystemStrings.str_run0, 29, 30000, 60000, 0.025f, 0.7f, 0.9f);
				}
				RescueTeamBaseLevel.myEagleHolder.activate();
				if (RescueTeamBaseLevel.myGullHolder == null)
				{
					RescueTeamBaseLevel.myGullHolder = new BirdsHolder();
					RescueTeamBaseLevel.myGullHolder.setup(Str.create("gull"), SystemStrings.str_run0, 29, 10000, 60000, 0.025f, 0.5f, 0.7f);
				}
				RescueTeamBaseLevel.myGullHolder.activate();
				base.listenEvents<ResourceProducedEvent>(delegate (ResourceProducedEvent evt)
				{
					// Adds each produced amount to the logic variable named after the resource.
					// Resources with no such variable are ignored.
					CalcVar calcVar = GameContext.logicManager.tryGetVariable(evt.RESOURCE_NAME);
					if (calcVar != null)
					{
						calcVar.inc(evt.AMOUNT);
					}
				});
				for (int i = 0; i < this.myScripts.Count; i++)
				{
					Manuscript manuscript = this.myScripts[i];
					// This is a reference comparison, so a script counts as a tutorial only when
					// getType returns the very Str instance SystemStrings.str_tutorial.
					if (object.ReferenceEquals(manuscript.getType(), SystemStrings.str_tutorial))
					{
						manuscript.addAfterCommandExecuteDelegate(new Manuscript.AfterCommandExecuteDelegate(Manuscript.afterTutorialCommandExecuteHolder));
					}
				}
				base.listenEvents<CantDoActionsEvent>(delegate (CantDoActionsEvent evt)
				{
					GameContext.audioManager.PlaySoundByName("path_blocked");
				});
				// Shows the base UI through a zero-delay job rather than directly inside onLoaded.
				GameContext.jobProcessor.Schedule(0L, delegate ()
				{
					GameContext.GetBootManager().getBaseLevelMainUIWindow().showUI(true);
				}, "ShowLevelUIJob");
				GameContext.userProfile.SetInt("_LAST_PLAYED_LEVEL", this.getLevelNum());
				base.addDestroyHandler(new HookHandler(delegate ()
				{
					AchieveManager.stopListen();
					// Achievements and the profile are saved here only when the level is left
					// without being completed.
					if (!this.isCompleted())
					{
						AchieveManager.save("achieve");
						GameContext.userProfile.SaveProfile(false);
					}
					RescueTeamBaseLevel.myEagleHolder.deactivate();
					RescueTeamBaseLevel.myGullHolder.deactivate();
					RescueTeamBuildingCreationManager.sys_reset();
					GameContext.GetBootManager().getBaseLevelMainUIWindow().showUI(false);
				}));
				this.addSoundListeners();
			}
		}

		private void addSoundListeners()
		{
			this.listenEvents<BuildingPlacedEvent>(delegate (BuildingPlacedEvent evt)
			{
				bool myIsDecorBuilding = evt.myIsDecorBuilding;
				if (myIsDecorBuilding)
				{
					GameContext.audioManager.PlaySound(Str.create("decor_placement_complete"));
				}
				else
				{
					GameContext.audioManager.PlaySound(Str.create("building_placement_complete"));
				}
			});
			this.listenEvents<ScienceCompletedEvent>(delegate (ScienceCompletedEvent evt)
			{
				GameContext.audioManager.PlaySound(Str.create("science_bought"));
			});
			this.listenEvents<SpecialistHiredEvent>(delegate (SpecialistHiredEvent evt)
			{
				GameContext.audioManager.PlaySound(Str.create("specialist_bought"));
			});
			this.listenEvents<CraftItemCompletedEvent>(delegate (CraftItemCompletedEvent evt)
			{
				GameContext.audioManager.PlaySound(Str.create("craft_item_bought"));
			});
		}

		/// <summary>
		/// The gameplay:started event fires before IsGamePlayStarted becomes 1, so a listener that
		/// reads that variable during the event still sees 0.
		/// </summary>
		private void startGamePlay()
		{
			EELevelObject.removeFog();
			this.setScrollLocked(false);
			TransformDataComponent.SetAutoUpdate(true);
			GameContext.eventRouter.fireEvent<ActionEvent>(new ActionEvent("gameplay:started", null));
			GameContext.logicManager.setVariableValue(SystemStrings.str_IsGamePlayStarted, 1);
		}

		protected override void onUpdateEvent()
		{
			base.onUpdateEvent();
			// On every update, repositions the entity that BuildingCreationManager is currently
			// creating, if any, against this level.
			Entity createdEntity = BuildingCreationManager.getCreatedEntity();
			if (createdEntity != null)
			{
				BuildingCreationManager.setBuildingPosition(createdEntity, this);
			}
		}

		private static BirdsHolder myGullHolder;

		private static BirdsHolder myEagleHolder;
	}
}
