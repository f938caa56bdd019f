/*
 * Shows a repeating carousel of icons above a building, one icon for each menu feature whose
 * resource is below a work cost of some entity on the level. process registers event listeners for
 * the entity and builds a background animator with a child icon animator under the building
 * owner's animator, then calls startIconsShow. Each show job rebuilds the icon list, shows one
 * icon, and schedules two hide jobs. When the background's hide tween completes, it advances
 * myCurrentIndex and calls startIconsShow again, which keeps the cycle going. Opening the menu,
 * working on an item or pausing cancels the cycle through cancelIconsShow, and destroying the
 * building unregisters the listeners and cancels all jobs.
 */
using System.Collections.Generic;
using App;
using App.Processing;
using Components;
using Core;
using Events;
using Spots;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.animation;
using ni.animation.mesh;
using ni.core;
using ni.events;
using ni.serialization;
using ni.tween;
using ni.tween.ease;
using ni.ui;
using ni.utils;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;

namespace rescueteam.logic.actions
{
    public class CreateIconsCarouselAction : ActionBase
    {
        /// <summary>
        /// Index into myIconsToShow of the icon shown next. It grows by one after each background
        /// hide completes, and the show job wraps it to 0 when the rebuilt list has become shorter.
        /// </summary>
        private int myCurrentIndex;
        private MeshAnimator myIcon;
        private MeshAnimator myIconBackground;
        /// <summary>
        /// Rebuilt by every show job. It holds no duplicate names because updateIconsToShowList
        /// checks Contains before each Add.
        /// </summary>
        private readonly List<Str> myIconsToShow = new List<Str>();
        /// <summary>
        /// Index-aligned with myMenuFeaturesResourceNames: entry i of that list is the resource
        /// variable name for feature i, or Str.Empty when the feature has none.
        /// </summary>
        private List<FeatureBase> myMenuFeatures;
        private List<Str> myMenuFeaturesResourceNames;
        /// <summary>
        /// Ids returned by gameplayProcessor.Schedule. cancelIconsShow treats a hide id of 0 or
        /// less as "no job held".
        /// </summary>
        private int myShowJob;
        private int myHideBackJob;
        private int myHideIconJob;
        /// <summary>
        /// The three tweens are created on first use, registered once on the building owner's tween
        /// component, and after that only rewound and re-added each cycle.
        /// </summary>
        private ITween myShowIconTween;
        private ITween myHideBackTween;
        private ITween myHideIconTween;
        /// <summary>
        /// myIsMenuOpen and myIsUnderWork are set by the event listeners and together gate
        /// canBeShown.
        /// </summary>
        private bool myIsMenuOpen;
        private bool myIsUnderWork;

        private static readonly Str str_iconBackgroundResource = Str.create("messagebg4");
        /// <summary>
        /// myIconLocalPosition and myIconLocalScale are relative to the background. The background
        /// offset is relative to the building animator.
        /// </summary>
        private static readonly Vector3 myIconLocalPosition = new Vector3(0, 0.08f, -0.01f);
        private static readonly Vector3 myIconLocalScale = new Vector3(1, 1, 1);
        private static readonly Vector3 myIconBackgroundLocalPosition = new Vector3(0.4f, 0.8f, -400f);
        /// <summary>
        /// Blackboard key under which the action's entity stores the building owner entity.
        /// </summary>
        private static readonly Str str_buildingOwner = Str.create("buildingOwner");

        public override ActionBase createInstance ()
        {
            return new CreateIconsCarouselAction();
        }

        /// <summary>
        /// Returns without clearing the list until createMenuFeaturesResourceNames has run, so the
        /// previous contents stay. It visits every entity that has both a MeshAnimatorComponent and
        /// a BlackboardComponent, and reads the work cost of each entity that has an
        /// ActorWorkFeature. A cost variable adds an icon only if its name matches a menu feature's
        /// resource name and the game currently holds less of it. Example: a cost of 50 gold with
        /// the variable at 30 adds the gold feature's icon, while a variable at 50 does not.
        /// </summary>
        private void updateIconsToShowList ()
        {
            if (myMenuFeaturesResourceNames == null)
                return;

            myIconsToShow.Clear ();
            IIndexedCollection<Core.Entity> entities = GameContext.entityEngine.getEntitiesFor (
                GameContext.entityEngine.createFilterBuilder (new[] { typeof (MeshAnimatorComponent), typeof (BlackboardComponent) }).build ());
            // Walks the collection from the last entity to the first. Icons are therefore added in
            // that order, which sets the order the carousel shows them.
            for (int i = entities.GetCount() - 1; i >= 0; i--)
            {
                Core.Entity boardEntity = entities.GetItem(i);
                // Entities that are under construction or marked by CheckMarks, and entities whose
                // animator component is missing, do not contribute costs.
                if ( EntityUtils.isUnderConstruction(boardEntity) || CheckMarks.isEntityMarked (boardEntity.getEntity()) || boardEntity.GetComponent<MeshAnimatorComponent>( MeshAnimatorComponent.index ) == null )
                    continue;

                ActorWorkFeature actorWorkFeature = EntityUtils.getActorWorkFeature(boardEntity);

                if (actorWorkFeature == null)
                    continue;

                IReadOnlyList<CalcVar> needGold = actorWorkFeature.getCost();
                for (int j = 0; j < needGold.Count; j++)
                {
                    CalcVar calcVar = needGold[j];
                    // Looks up the menu feature whose resource is this cost variable. Costs in
                    // resources that no menu feature provides are ignored.
                    int indexInVariableNames = myMenuFeaturesResourceNames.IndexOf(calcVar.getName());
                    if (indexInVariableNames < 0)
                        continue;

                    Str iconName = myMenuFeatures[indexInVariableNames].getIconName();
                    // One icon per feature is enough, even when several entities are short of the
                    // same resource.
                    if (myIconsToShow.Contains(iconName))
                        continue;

                    // Reads the current variable value with a default of 0, so a resource the game
                    // has never set counts as 0 and is short for any positive cost.
                    if (GameContext.logicManager.getVariable(calcVar.getName(), 0f).getValue() < calcVar.getValue())
                    {
                        myIconsToShow.Add(iconName);
                    }
                }
            }
        }

        /// <summary>
        /// Fills myMenuFeaturesResourceNames in the same order as myMenuFeatures, so an index found
        /// in one list selects the feature in the other. Only an ActorWorkFeature with a
        /// returned-to-base feature that has a changeVariables action yields a name, namely the
        /// first variable that action changes. Every other feature gets Str.Empty as a placeholder,
        /// which keeps the two lists the same length. myMenuFeatures must be set before this runs.
        /// </summary>
        private void createMenuFeaturesResourceNames ()
        {
            myMenuFeaturesResourceNames = new List<Str>(myMenuFeatures.Count);
            for (int i = 0; i < myMenuFeatures.Count; i++)
            {
                FeatureBase feature = myMenuFeatures[i];

                Str resourceName = Str.Empty;
                if (feature is ActorWorkFeature)
                {
                    FeatureBase returnedToBaseFeature = ((ActorWorkFeature)feature).getReturnedToBaseFeature();
                    if(returnedToBaseFeature != null)
                    {
                        ActionBase changeVarAction = returnedToBaseFeature.getActionByType(SystemStrings.str_changeVariables);
                        if (changeVarAction != null)
                            resourceName = ((ChangeVariablesAction) changeVarAction).myVariables[0].getName();
                    }
                }

                myMenuFeaturesResourceNames.Add(resourceName);
            }
        }

        /// <summary>
        /// Does all setup at once and then completes right away, returning true in every case,
        /// including a dead entity or no building owner. The carousel then runs on by itself
        /// through the listeners and scheduled jobs, after the action has finished.
        /// </summary>
        protected override bool process (FeatureBase feature, Entity entity, ActionHandler complete)
        {
            if (entity != null && entity.isAlive())
            {
                BlackboardComponent blackboardComponent = entity.GetComponent<BlackboardComponent>(BlackboardComponent.index);
                Entity buildingOwner = blackboardComponent.GetEntity(str_buildingOwner);
                if (buildingOwner != null)
                {
                    // Each listener receives the events of every entity, so it compares the
                    // event's entity with this one. Showing the menu sets the flag and stops the
                    // carousel, and hiding it clears the flag and restarts the carousel.
                    IListenerHolder showFeaturesMenuListenerHolder = GameContext.eventRouter.registerListener<FeaturesMenuEvent>(evt =>
                    {
                        if(entity.Equals(evt.myEntity))
                        {
                            myIsMenuOpen = evt.myIsShow;
                            if(evt.myIsShow)
                                cancelIconsShow();
                            else
                                startIconsShow(buildingOwner);
                        }
                    });

                    // Work start blocks the carousel through myIsUnderWork. Both the finish and
                    // the cancel listeners below clear the flag and restart the carousel.
                    IListenerHolder startWorkOnItemEventListenerHolder = GameContext.eventRouter.registerListener<StartWorkOnItemEvent>(evt =>
                    {
                        if(entity.Equals(evt.myEntity))
                        {
                            myIsUnderWork = true;
                            cancelIconsShow();
                        }
                    });

                    IListenerHolder finishWorkOnItemEventListenerHolder = GameContext.eventRouter.registerListener<FinishWorkOnItemEvent>(evt =>
                    {
                        if(entity.Equals(evt.myEntity))
                        {
                            myIsUnderWork = false;
                            startIconsShow(buildingOwner);
                        }
                    });

                    IListenerHolder cancelWorkOnItemEventListenerHolder = GameContext.eventRouter.registerListener<CancelWorkOnItemEvent>(evt =>
                    {
                        if(entity.Equals(evt.myEntity))
                        {
                            myIsUnderWork = false;
                            startIconsShow(buildingOwner);
                        }
                    });

                    // This listener does not filter by entity and reads TimeManager.IsPaused
                    // rather than the event. A pause therefore stops the carousel for every
                    // building, and resuming restarts it. The pause state is not stored in any
                    // field checked by canBeShown.
                    IListenerHolder gameplayPauseEventListenerHolder = GameContext.eventRouter.registerListener<GameplayPauseEvent>(evt =>
                    {
                        if(TimeManager.IsPaused)
                            cancelIconsShow();
                        else
                            startIconsShow(buildingOwner);
                    });

                    // One handler is added to the building animator, the background and the icon.
                    // Destroying any of them unregisters all five listeners and cancels the three
                    // jobs.
                    HookHandler destroyBuildingHandler = new HookHandler(delegate
                                                                         {
                                                                             showFeaturesMenuListenerHolder.unlisten();
                                                                             startWorkOnItemEventListenerHolder.unlisten();
                                                                             finishWorkOnItemEventListenerHolder.unlisten();
                                                                             cancelWorkOnItemEventListenerHolder.unlisten();
                                                                             gameplayPauseEventListenerHolder.unlisten();
                                                                             cancelAllJobs();
                                                                         });

                    var buildingAnimator = buildingOwner.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
                    buildingAnimator.addDestroyHandler(destroyBuildingHandler);

                    // The features menu is read from the entity's game object descriptor. If it
                    // has no menu feature, or the menu has no valid features for this entity, no
                    // animators are created and no show is started.
                    FeaturesMenuFeature menuFeature = (FeaturesMenuFeature)entity.GetComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor().getFeature(SystemStrings.str_featuresMenu);
                    if (menuFeature != null)
                    {
                        myMenuFeatures = menuFeature.getValidFeatures(entity);
                        if (myMenuFeatures.Count > 0)
                        {
                            createMenuFeaturesResourceNames();
                            // The background is created from str_iconBackgroundResource and stays
                            // inactive until a show job activates it.
                            myIconBackground = AnimatorRegistry.createFromJson<MeshAnimator>(str_iconBackgroundResource);
                            myIconBackground.setSequence(myIconBackground.getDefaultSequence());
                            myIconBackground.addDestroyHandler(destroyBuildingHandler);
                            myIconBackground.name = "iconBackground";
                            buildingAnimator.addChild(myIconBackground, Vector3.zero, false);
                            myIconBackground.setActive(false);
                            // The offset is written both to the Unity transform and to
                            // TransformDataComponent. The icon below is set up the same way.
                            myIconBackground.transform.localPosition = myIconBackgroundLocalPosition;
                            myIconBackground.TransformDataComponent.SetPosition(myIconBackgroundLocalPosition);


                            // The icon animator starts with no resource. Each show job loads the
                            // current icon into it with AnimatorRegistry.reloadFromResource.
                            myIcon = BaseObject.createObject<MeshAnimator>();
                            myIcon.addDestroyHandler(destroyBuildingHandler);
                            myIcon.name = "icon";
                            myIconBackground.addChild(myIcon, Vector3.zero , false);
                            myIcon.transform.localPosition = myIconLocalPosition;
                            myIcon.TransformDataComponent.SetPosition(myIconLocalPosition);
                            myIcon.transform.localScale = myIconLocalScale;
                            myIcon.TransformDataComponent.SetScale(myIconLocalScale.x, myIconLocalScale.y);

                            // Schedules the first show. After this, the cycle is kept going by the
                            // hide tween's completion and by the listeners.
                            startIconsShow(buildingOwner);
                        }
                    }
                }
            }
            complete();
            return true;
        }

        /// <summary>
        /// Called from the destroy handler. Unlike cancelIconsShow, it only cancels the jobs and
        /// does not run pending hide jobs first.
        /// </summary>
        private void cancelAllJobs ()
        {
            GameContext.gameplayProcessor.Cancel(myShowJob);
            GameContext.gameplayProcessor.Cancel(myHideIconJob);
            GameContext.gameplayProcessor.Cancel(myHideBackJob);
        }

        /// <summary>
        /// Stops the cycle but finishes any icon already on screen: running the pending hide jobs
        /// starts their hide tweens at once instead of after the delay. The pending show job is
        /// only cancelled, so nothing new appears until startIconsShow is called again.
        /// </summary>
        private void cancelIconsShow ()
        {
            GameContext.gameplayProcessor.Cancel(myShowJob);
            // A job id of 0 or less means no job is held. Each hide job is run at once before it is
            // cancelled, and the id is reset to -1 so that a later cancel does nothing.
            if (myHideIconJob > 0)
            {
                GameContext.gameplayProcessor.RunJob(myHideIconJob);
                GameContext.gameplayProcessor.Cancel(myHideIconJob);
                myHideIconJob = -1;
            }
            if (myHideBackJob > 0)
            {
                GameContext.gameplayProcessor.RunJob(myHideBackJob);
                GameContext.gameplayProcessor.Cancel(myHideBackJob);
                myHideBackJob = -1;
            }
        }

        /// <summary>
        /// Pause is not part of this check; pausing is handled directly by the pause listener.
        /// </summary>
        private bool canBeShown ()
        {
            return !myIsMenuOpen && !myIsUnderWork;
        }

        /// <summary>
        /// Does nothing while the carousel is blocked. Otherwise it replaces any pending show job
        /// with a new one, delayed by a randomNormal value from 5000 and 7000 cast to long. The job
        /// checks the block again when it runs, because a flag may have changed during the wait. If
        /// the carousel is blocked or no icon is needed, the job schedules startIconsShow after
        /// 2000, which then waits another random delay. Both hide jobs run 3000 after the icon
        /// appears.
        /// </summary>
        private void startIconsShow (Entity buildingOwner)
        {
            if (!canBeShown())
                return;

            GameContext.gameplayProcessor.Cancel(myShowJob);
            myShowJob = GameContext.gameplayProcessor.Schedule((long)NIMathUtils.randomNormal(5000, 7000), delegate
                                                                                 {
                                                                                     if (!canBeShown())
                                                                                     {
                                                                                         GameContext.gameplayProcessor.Cancel(myShowJob);
                                                                                         myShowJob = GameContext.gameplayProcessor.Schedule(2000, delegate
                                                                                                                                                              {
                                                                                                                                                                  startIconsShow(buildingOwner);
                                                                                                                                                              }, "StartIconsShowJob") ;
                                                                                         return;
                                                                                     }

                                                                                     updateIconsToShowList();

                                                                                     if (myIconsToShow.Count == 0)
                                                                                     {
                                                                                         GameContext.gameplayProcessor.Cancel(myShowJob);
                                                                                         myShowJob = GameContext.gameplayProcessor.Schedule(2000, delegate
                                                                                                                                                              {
                                                                                                                                                                  startIconsShow(buildingOwner);
                                                                                                                                                              }, "StartIconsShowJob");
                                                                                         return;
                                                                                     }

                                                                                     // Wraps an index that is beyond a shrunken list.
                                                                                     // Example: after three icons myCurrentIndex is 3; if
                                                                                     // the rebuilt list has 2 entries it restarts at 0,
                                                                                     // and with 4 entries it shows the fourth.
                                                                                     if (myCurrentIndex >= myIconsToShow.Count)
                                                                                         myCurrentIndex = 0;

                                                                                     AnimatorRegistry.reloadFromResource(myIcon, myIconsToShow[myCurrentIndex]);
                                                                                     // Resets HSBA to full alpha on both animators. The
                                                                                     // previous cycle's hide tween left the icon's alpha
                                                                                     // at 0.
                                                                                     myIcon.HSBA = new Vector4(0, 0, 0, 1);
                                                                                     myIconBackground.HSBA = new Vector4(0, 0, 0, 1);
                                                                                     myIconBackground.setActive(true);
                                                                                     // The zoom tween on the background is created once
                                                                                     // under the key showIconTween and rewound on every
                                                                                     // later cycle.
                                                                                     if (myShowIconTween == null)
                                                                                     {
                                                                                         myShowIconTween = TweenEffects.zoomEffect(myIconBackground.transform, true, 0.5f);
                                                                                         EntityUtils.addTweenToTweenComponent (buildingOwner, Str.create ("showIconTween"), myShowIconTween, false);
                                                                                     }

                                                                                     myShowIconTween.rewind();
                                                                                     TweenEngine.addTween(myShowIconTween);

                                                                                     // Fades only the icon's alpha from 1 to 0 over 0.5
                                                                                     // with a quadratic ease, keeping its current hue,
                                                                                     // saturation and brightness.
                                                                                     myHideIconJob = GameContext.gameplayProcessor.Schedule(3000, delegate
                                                                                                                                                              {
                                                                                                                                                                  if (myHideIconTween == null)
                                                                                                                                                                  {
                                                                                                                                                                      myHideIconTween = new Tween(0.5f, 1, 0, EaseQuadratic.easeInOut, delegate(float value)
                                                                                                                                                                                                                                       {
                                                                                                                                                                                                                                           Vector4 currentHSBA = myIcon.HSBA;
                                                                                                                                                                                                                                           myIcon.HSBA = new Vector4(currentHSBA.x, currentHSBA.y, currentHSBA.z, value);
                                                                                                                                                                                                                                       }, true);
                                                                                                                                                                      EntityUtils.addTweenToTweenComponent (buildingOwner, Str.create ("hideIconTween"), myHideIconTween, false);
                                                                                                                                                                  }

                                                                                                                                                                  myHideIconTween.rewind();
                                                                                                                                                                  TweenEngine.addTween(myHideIconTween);
                                                                                                                                                              }, "HideIconJob");

                                                                                     // Removes the background with removeEntityEffect.
                                                                                     // The completion delegate is attached only when the
                                                                                     // tween is first created, and it is what moves the
                                                                                     // carousel on: it hides the background, advances the
                                                                                     // index, drops the icon fade tween and calls
                                                                                     // startIconsShow.
                                                                                     myHideBackJob = GameContext.gameplayProcessor.Schedule(3000, delegate
                                                                                                                                                               {
                                                                                                                                                                   if (myHideBackTween == null)
                                                                                                                                                                   {
                                                                                                                                                                       myHideBackTween = TweenEffects.removeEntityEffect(myIconBackground.getEntity(), true);
                                                                                                                                                                       EntityUtils.addTweenToTweenComponent (buildingOwner, Str.create ("hideIconBackTween"), myHideBackTween, false);
                                                                                                                                                                       myHideBackTween.setTweenCompletedDelegate(delegate
                                                                                                                                                                                                                 {
                                                                                                                                                                                                                     myIconBackground.setActive(false);
                                                                                                                                                                                                                     myCurrentIndex++;
                                                                                                                                                                                                                     TweenEngine.removeTween(myHideIconTween);
                                                                                                                                                                                                                     startIconsShow(buildingOwner);
                                                                                                                                                                                                                 });
                                                                                                                                                                   }
                                                                                                                                                                   myHideBackTween.rewind();
                                                                                                                                                                   TweenEngine.addTween(myHideBackTween);
                                                                                                                                                               }, "HideBackJob");
                                                                                 }, "ShowJob");
        }
    }
}
