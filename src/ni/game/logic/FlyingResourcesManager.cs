/*
 * Shows short-lived "+N" or "-N" resource labels that move and fade out, and reuses the label
 * windows through a pool with one stack per resource name. initialize builds ten windows for each
 * resource variable and parks them under a hidden holder. It also subscribes to level load and
 * unload. While a level is loaded, resource-added and resource-removed events start labels through
 * the gameplay processor, parented to the level object. Callers can also start labels through the
 * job processor with their own parent. Each label waits 300 × its index in the resource list, then
 * runs a move-then-fade tween chain, and goes back to its pool when the chain completes. On
 * unload, every label still out is returned, the event listeners and tweens are dropped, and
 * pending jobs are cancelled.
 */
using System.Collections.Generic;
using App;
using Collections;
using Components;
using ni.game.based;
using ni.game.gameresources;
using ni.ui;
using ni.utils.calc;
using ni.utils.str;
using UnityEngine;
using ni.game.logic.workqueue;
using ni.events;
using ni.tween;
using ni.tween.ease;

namespace ni.game.logic
{
	public class FlyingResourcesManager
	{
		/// <summary>
		/// Listener handles registered on level load; they are unlistened and cleared on level
		/// unload.
		/// </summary>
		private readonly List<IListenerHolder> myGameplayListeners = new List<IListenerHolder>();
		/// <summary>
		/// Tweens started from level events. Entries stay here until level unload removes them from
		/// TweenEngine and clears the list.
		/// </summary>
		private readonly List<ITween> myGameplayTweens = new List<ITween>();
		private readonly List<ITween> myJobProcessorTweens = new List<ITween>();
		/// <summary>
		/// Ids of job-processor jobs that have not run yet. Each job removes its own id when it
		/// runs.
		/// </summary>
		private readonly List<int> myRunningJobs = new List<int>();
		private readonly HashMap<Str, Stack<FlyingResourceCountWindow>> myFlyingResPool =
			new HashMap<Str, Stack<FlyingResourceCountWindow>>(false, "");
		/// <summary>
		/// Windows currently taken from the pools. Level unload uses this set to return windows
		/// whose tweens never completed.
		/// </summary>
		private readonly HashSet<FlyingResourceCountWindow> myBusyFlyingResources =
			new HashSet<FlyingResourceCountWindow>();

		private BaseObject myFlyingResourcesHolder;
		
		public void initialize()
		{
			// flyingResourcesHolder
			myFlyingResourcesHolder = BaseObjectClass.build("FlyingResourcesHolder", true);
			// Windows are parented to this holder while idle in a pool; freeFlyingResourceWindow
			// moves them back here.
			WindowManager.park(myFlyingResourcesHolder, Vector3.zero);
			List<CalcVar> resources = GameContext.logicManager.getVariables(SystemStrings.str_resource);
			for (int i = 0; i < resources.Count; i++)
			{
				CalcVar resource = resources[i];
				Stack<FlyingResourceCountWindow> pool = getFlyingResourcePool(resource.getName());
				// Ten windows per resource are built up front. getFlyingResourceWindow builds more
				// when a pool runs empty, so a pool can grow past ten.
				for (int j = 0; j < 10; j++)
				{
					FlyingResourceCountWindow resourceWindow = createFlyingResourceWindow(resource);
					pool.Push(resourceWindow);
				}
			}
			GameContext.eventRouter.registerListener<LevelLoadedEvent>(onLevelLoadedHandler);
			GameContext.eventRouter.registerListener<LevelUnLoadedEvent>(onLevelUnLoadedHandler);
		}

		private void onLevelLoadedHandler(LevelLoadedEvent e)
		{
			myGameplayListeners.Add(GameContext.eventRouter.registerListener<ResourcesAddedAtPositionEvent>(
				evt =>
				{
					createFlyingResources(evt.RESOURCES, evt.POSITION, "+");
				}));
			myGameplayListeners.Add(GameContext.eventRouter.registerListener<ResourcesRemovedAtPositionEvent>(
				evt =>
				{
					createFlyingResources(evt.RESOURCES, evt.POSITION, "-");
				}));
		}

		private void onLevelUnLoadedHandler(LevelUnLoadedEvent evt)
		{
			// free flying resources
			List<FlyingResourceCountWindow> flyingResources = new List<FlyingResourceCountWindow>();
			// The busy set is copied first because freeFlyingResourceWindow removes from that set,
			// and a HashSet cannot be changed while it is being enumerated.
			var enumerator = myBusyFlyingResources.GetEnumerator();
			while (enumerator.MoveNext()) flyingResources.Add(enumerator.Current);
			for (int i = 0; i < flyingResources.Count; i++)
			{
				FlyingResourceCountWindow flyingResource = flyingResources[i];
				freeFlyingResourceWindow(flyingResource.getResourceName(), flyingResource);
			}
			myBusyFlyingResources.Clear();

			// listeners
			for (int i = 0; i < myGameplayListeners.Count; i++)
			{
				if (myGameplayListeners[i] != null)
				{
					myGameplayListeners[i].unlisten();
				}
			}
			myGameplayListeners.Clear();

			// tweens
			for (int i = 0; i < myGameplayTweens.Count; i++)
			{
				if (myGameplayTweens[i] != null)
				{
					TweenEngine.removeTween(myGameplayTweens[i]);
				}
			}
			myGameplayTweens.Clear();

			// jobs and their tweens
			completeJobProcessorTweensAndJobs();
		}

		private void createFlyingResources(IReadOnlyList<CalcVar> resources, Vector3 targetPosition, string textPrefix)
		{
			// Resources tagged as level-logic or invisible are skipped, but they still use up an
			// index. With [a (skipped), b], b still waits 300.
			for (int i = 0; i < resources.Count; i++)
			{
				CalcVar resource = resources[i];
				if (GameContext.logicManager.isVariableTagged(resource.getName(), SystemStrings.str_levelLogicResource))
					continue;
				if (GameContext.logicManager.isVariableTagged(resource.getName(), SystemStrings.str_levelLogicResourceInvisible))
					continue;

				FlyingResourceCountWindow tooltip = getFlyingResourceWindow(resource, true);
				tooltip.setResourceCount(textPrefix + StringUtils.formatAsInt(resource.getValue()));
				tooltip.TransformDataComponent.SetPosition(new Vector3(targetPosition.x, targetPosition.y,
					EntityTransform.CalculateZ(25, targetPosition.y) - tooltip.zIndex));
				tooltip.setActive(false);

				GameContext.gameplayProcessor.Schedule(300 * i, delegate
				{
					tooltip.setActive(true);
					tooltip.setAlpha(1f);

					// The chain runs the local move effect first and then fades alpha from 1 to 0
					// over 0.25.
					ITween effects = new TweenChain(new ITween[]
						{
							TweenEffects.moveLocalPositionEffect(tooltip.TransformDataComponent, true),
							new Tween(0.25f, 1f, 0f, EaseLinear.easeNone, delegate (float value)
							{
								float alpha = value;
								tooltip.setAlpha(alpha);
							})
						},
						true);

					// When the chain completes, the window goes back to its pool; this is the
					// normal release path.
					effects.setTweenCompletedDelegate(delegate
					{
						freeFlyingResourceWindow(resource.getName(), tooltip);
					});
					myGameplayTweens.Add(effects);
					TweenEngine.addTween(effects);
				}, "FlyingResourceCountJob", false, 0, null);
			}
		}

		/// <summary>
		/// Same flow as createFlyingResources, but with the job processor, a caller-supplied parent
		/// and no level scaling. The z is derived as -5 - target z - zIndex. The jobs and tweens
		/// are tracked so that completeJobProcessorTweensAndJobs can stop them.
		/// </summary>
		public void createFlyingResourcesUseJobProcessor(BaseObject parent, IReadOnlyList<CalcVar> resources,
			Vector3 targetPosition, string textPrefix)
		{
			for (int i = 0; i < resources.Count; i++)
			{
				CalcVar resource = resources[i];
				if (GameContext.logicManager.isVariableTagged(resource.getName(), SystemStrings.str_levelLogicResource))
					continue;
				if (GameContext.logicManager.isVariableTagged(resource.getName(), SystemStrings.str_levelLogicResourceInvisible))
					continue;

				FlyingResourceCountWindow tooltip = getFlyingResourceWindow(resource, false, parent);
				tooltip.setResourceCount(textPrefix + StringUtils.formatAsInt(resource.getValue()));
				EntityTransform tooltipTransformDataComponent = tooltip.TransformDataComponent;
				tooltipTransformDataComponent.SetAutoUpdate(true);
				tooltipTransformDataComponent.SetPosition(new Vector3(targetPosition.x, targetPosition.y,
					-5 - targetPosition.z - tooltip.zIndex));
				tooltip.setActive(false);

				// queueJob is declared inside the loop, so each closure captures its own id. The
				// closure reads it when the job runs, after Schedule has returned and the id has
				// been assigned.
				int queueJob = -1;
				queueJob = GameContext.jobProcessor.Schedule(300 * i, delegate
				{
					tooltip.setActive(true);
					tooltip.setAlpha(1f);

					ITween effects = new TweenChain(new ITween[]
						{
							TweenEffects.moveLocalPositionEffect(tooltipTransformDataComponent, false),
							new Tween(0.25f, 1f, 0f, EaseLinear.easeNone, 
								value =>
							{
								tooltip.setAlpha(value);
							})
						},
						false);

					effects.setTweenCompletedDelegate(() =>
					{
						freeFlyingResourceWindow(resource.getName(), tooltip);
					});
					myJobProcessorTweens.Add(effects);
					TweenEngine.addTween(effects);

					myRunningJobs.Remove(queueJob);
				}, "FlyingResourceCountJob", false, 0, null);
				myRunningJobs.Add(queueJob);
			}
		}

		/// <summary>
		/// Finalises and removes every tracked job-processor tween, cancels the jobs that have not
		/// run, and then clears both lists. Level unload calls this; callers can also call it
		/// directly.
		/// </summary>
		public void completeJobProcessorTweensAndJobs()
		{
			for (int i = myJobProcessorTweens.Count - 1; i >= 0; i--)
			{
				ITween jobProcessorTween = myJobProcessorTweens[i];
				if (jobProcessorTween != null)
				{
					jobProcessorTween.finalise(false);
					TweenEngine.removeTween(jobProcessorTween);
				}
			}

			for (int i = myRunningJobs.Count - 1; i >= 0; i--)
			{
				GameContext.jobProcessor.Cancel(myRunningJobs[i]);
			}

			myJobProcessorTweens.Clear();
			myRunningJobs.Clear();
		}

		// pool
		private Stack<FlyingResourceCountWindow> getFlyingResourcePool(Str resName)
		{
			// The code treats a null lookup as a missing key and creates the stack on first use.
			Stack<FlyingResourceCountWindow> resStack = myFlyingResPool[resName];
			if (resStack == null)
			{
				resStack = new Stack<FlyingResourceCountWindow>();
				myFlyingResPool.Put(resName, resStack);
			}
			return resStack;
		}

		private FlyingResourceCountWindow createFlyingResourceWindow(CalcVar resource)
		{
			FlyingResourceCountWindow tooltip = FlyingResourceCountWindowClass.build();
			Str resName = resource.getName();
			tooltip.setResourceName(resName);
			GameResource gameRes = GameContext.GetBootManager().getGameDataModel().getResource(resName);
			// The icon2 image is preferred, with a fallback to the regular icon when icon2 is
			// empty.
			Str iconName = gameRes.getIcon2();
			if (Str.isNullOrEmpty(iconName))
			{
				iconName = gameRes.getIcon();
			}
			tooltip.setResourceIcon(iconName);
			tooltip.setResourceCount("0");
			tooltip.setActive(false);
			myFlyingResourcesHolder.addChild(tooltip, Vector3.zero, false);
			return tooltip;
		}

		/// <summary>
		/// setLevelScale switches both auto-update and constant scale on the transform. Scale is
		/// reset to 1,1 and applied before reparenting, so leftover values from earlier use are
		/// cleared. A null parent defaults to the current level object.
		/// </summary>
		private FlyingResourceCountWindow getFlyingResourceWindow(CalcVar resource, bool setLevelScale, BaseObject parent = null)
		{
			Stack<FlyingResourceCountWindow> resStack = getFlyingResourcePool(resource.getName());
			FlyingResourceCountWindow tooltip;
			if (resStack.Count == 0)
			{
				tooltip = createFlyingResourceWindow(resource);
			}
			else
			{
				tooltip = resStack.Pop();
			}

			tooltip.TransformDataComponent.SetAutoUpdate(setLevelScale);
			tooltip.TransformDataComponent.SetConstantScale(setLevelScale);
			if (parent == null)
			{
				parent = LevelObject.getLevelObject();
			}
			tooltip.TransformDataComponent.SetScale(1,1);
			tooltip.TransformDataComponent.ApplyChanges();
			parent.addChild(tooltip, Vector3.zero, true);

			myBusyFlyingResources.Add(tooltip);
			return tooltip;
		}

		/// <summary>
		/// The window is deactivated, reparented to the hidden holder and pushed onto the pool for
		/// resourceName. Callers pass the same name that the window was taken under.
		/// </summary>
		private void freeFlyingResourceWindow(Str resourceName, FlyingResourceCountWindow window)
		{
			Stack<FlyingResourceCountWindow> resStack = getFlyingResourcePool(resourceName);
			window.setActive(false);
			window.TransformDataComponent.SetAutoUpdate(false);
			myFlyingResourcesHolder.addChild(window, Vector3.zero, false);
			resStack.Push(window);

			myBusyFlyingResources.Remove(window);
		}
	}
}
