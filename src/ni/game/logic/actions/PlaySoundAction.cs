/*
 * Plays or stops a labelled sound on an entity's AudioComponent. loadFromJson picks the mode from
 * the "action" key. When the conditions hold, process either plays the resolved path or removes
 * the labelled source. A count of zero or less makes one looped source, stored under the label and
 * replacing any earlier one. A positive count plays once, then schedules the remaining plays
 * spaced by clip length plus delay, and cancels them when the level object is destroyed.
 */
using ni.game.based;
using ni.game.logic.features;
using ni.utils.math;
using ni.utils.str;

using ni.serialization;
using ni.events;
using App;
using App.Processing;
using Collections;
using Spots;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
	public class PlaySoundAction : ActionBase
	{
		/// <summary>
		/// When this list is non-empty, its entries replace mySoundPath for every read of
		/// soundPath.
		/// </summary>
		private readonly ItemList<Str> mySoundPathOptions = new ItemList<Str>(8);
		private bool isPlaySound = true;
		private Str mySoundPath;

		public Str soundPath
		{
			// Each read draws a fresh index from randomNormal between 0 and the option count, so
			// two reads can give different paths. The setter writes only mySoundPath, so while
			// options exist the value it sets is not returned.
			get
			{
				if (mySoundPathOptions.size() > 0)
				{
					var i = NIMathUtils.randomNormal(0, mySoundPathOptions.size());
					return mySoundPathOptions.get(i);
				}
				else
				{
					return mySoundPath;
				}
			}
			set => mySoundPath = value;
		}

		public Str mySoundLabel;
		public int mySoundCount = 1;
		/// <summary>
		/// Passed to PlaySound only for looped sounds; one-shot and repeat plays use their own
		/// fixed limits.
		/// </summary>
		public int sameCountLimit = -1;
		public int mySoundDelayBetweenSounds;
		public bool mySoundDuringAction;
		private string generateMeshKey;

		/// <summary>
		/// The copy gets the path as soundPath resolves it now, which is one random option when
		/// options exist, and it gets no option list. Fields not listed keep their initial values.
		/// </summary>
		public override ActionBase createInstance()
		{
			return new PlaySoundAction()
			{
				soundPath = this.soundPath,
				mySoundLabel = this.mySoundLabel,
				mySoundDelayBetweenSounds = this.mySoundDelayBetweenSounds,
				mySoundCount = this.mySoundCount,
				mySoundDuringAction = this.mySoundDuringAction
			};
		}

		protected override void saveToJson(JsonSerializer actionJson)
		{
			base.saveToJson(actionJson);
			actionJson.addNotEmpty("soundLabel", mySoundLabel);
			actionJson.addNotEmpty("playSound", mySoundPath);
			if (mySoundPathOptions.size() > 0)
			{
				// Each option is written as an object with a "playSound" key, the shape
				// loadFromJson reads back.
				var array = actionJson.getJsonSerializerArray("randomSoundPathOptions");
				for (var i = 0; i < mySoundPathOptions.size(); i++)
				{
					array.addItem().add("playSound", mySoundPathOptions.get(i));
				}
			}

			actionJson.add("soundDelayBetween", mySoundDelayBetweenSounds);
			actionJson.add("soundCount", mySoundCount);
			actionJson.add("sameCountLimit", sameCountLimit);
			actionJson.add("soundDuringAction", mySoundDuringAction);
			actionJson.addNotEmpty("meshKeyWithString", generateMeshKey);
		}

		public override void loadFromJson(JsonSerializer actionJson)
		{
			base.loadFromJson(actionJson);
			// Any other action value, including a missing one, turns the action into a stop of the
			// labelled sound.
			if (actionJson.getString("action", "") ==
				"playSound")
			{
				isPlaySound = true;
			}
			else
			{
				// stop looped sound
				isPlaySound = false;
			}

			// The label defaults to loopSound, which is also the key used to find and stop the
			// source later.
			mySoundLabel = actionJson.getStr("soundLabel", Str.create("loopSound"));
			mySoundPath = actionJson.getStr("playSound");
			var optionsArray = actionJson.getJsonSerializerArray("randomSoundPathOptions");
			if (optionsArray != null)
			{
				for (int i = 0; i < optionsArray.size(); i++)
				{
					JsonSerializer item = optionsArray.getItem(i);
					mySoundPathOptions.add(item.getStr("playSound"));
				}
			}
			mySoundDelayBetweenSounds = actionJson.getInt("soundDelayBetween", 0);
			mySoundCount = actionJson.getInt("soundCount", 1);
			sameCountLimit = actionJson.getInt("sameCountLimit", -1);
			mySoundDuringAction = actionJson.getBool("soundDuringAction");
			generateMeshKey = actionJson.getString("meshKeyWithString", "");
		}

		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			GameContext.GetLogger(LogLevel.debug)?.Log("red",
				"Process PlaySoundAction, soundPath = \"" + soundPath + "\", soundLabel = \"" + mySoundLabel + "\", soundCount = " + mySoundCount +
				", feature:" + feature.getName());
			base.process(feature, entity, complete);
			if (string.IsNullOrEmpty(generateMeshKey) == false)
			{
				var skin = entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
				// The path is built from the entity's game object type followed by the key, for
				// example type "Tree" and key "_hit" give "Tree_hit".
				soundPath = Str.create(skin.GetGameObjectType() + generateMeshKey);
			}
			if ((checkAllConditions(entity)))
			{
				if (isPlaySound)
				{
					processAudioSource(entity, soundPath, mySoundCount, mySoundDelayBetweenSounds, mySoundLabel, sameCountLimit);
				}
				else
				{
					stopAudioSource(entity, mySoundLabel);
				}
			}

			complete();
			return true;
		}

		public static void stopAudioSource(Core.Entity entity, Str soundLabel)
		{
			// Removes the source stored under the label from the entity's component.
			var unitAudioSources = entity.getComponent<AudioComponent>(AudioComponent.index);
			unitAudioSources.removeSource(soundLabel);
		}

		public static void processAudioSource(
			Core.Entity entity, Str soundPath, int count, int delayBetweenSounds, Str soundLabel, int sameCountLimit = -1)
		{
			// A count of zero or less means loop. Any source already under the label is stopped
			// first, so one label holds at most one loop.
			if (count <= 0)
			{
				var unitAudioSources = entity.getComponent<AudioComponent>(AudioComponent.index);
				var audioSource = unitAudioSources.getSource(soundLabel);
				if (audioSource)
				{
					GameContext.audioManager.StopSource(audioSource);
				}

				audioSource = GameContext.audioManager.PlaySound(soundPath, true, sameCountLimit);
				// The implicit bool test is false for a missing source. In that case the label
				// entry is removed rather than left pointing at the old, stopped source.
				if (!audioSource)
				{
					unitAudioSources.removeSource(soundLabel);
					return;
				}

				unitAudioSources.addSource(soundLabel, audioSource);
			}
			else
			{
				// If the first play gives no source or no clip, no repeats are scheduled.
				var source = GameContext.audioManager.PlaySound(soundPath, false, 3);
				if (source == null)
					return;
				
				var clip = source.clip;
				if (clip == null)
					return;
				
				var maxClipLength = clip.length;
				if (count > 1)
				{
					// The interval in milliseconds is the clip length times 1000 plus the delay.
					// For example, a 1.5-second clip with a 200 delay gives 1700. With count 3 the
					// job is given 2, because the first play already happened above.
					var job = GameContext.jobProcessor.Schedule(
						(int)(maxClipLength * 1000 + delayBetweenSounds),
						() => { GameContext.audioManager.PlaySound(soundPath, false, 8); }, "soundRepeater", true,
						count - 1);
					// Cancelling on level destroy keeps the repeats from running after the level
					// object is gone.
					LevelObject.getLevelObject().addDestroyHandler(new HookHandler(() =>
					{
						GameContext.jobProcessor.Cancel(job);
					}), null);
				}

			}
		}
	}
}
