/*
 * Runs a level of the rescue game on top of the time-management level base. When loaded outside
 * editor mode it activates two shared BirdsHolder instances, schedules four reminder jobs that
 * show a notification only when their condition holds, tracks entities without electricity through
 * event listeners, wires rock falls triggered by finishing work on labeled stones, and queues
 * sounds for worker, building and task events. The destroy handler registered in onLoaded undoes
 * the jobs, listeners and bird activation. Static and instance helpers land a helicopter on a
 * target with a tween, release luggage carried by a character and launch falling rocks.
 */
using System.Collections.Generic;
using ni.game.units;
using ni.utils.math;
using ni.utils.str;
using rescueteam.logic;
using ni.animation;
using ni.animation.mesh;
using ni.game.logic.workqueue;
using ni.ui.window.tasks;
using ni.game.based;
using ni.game.spots;
using ni.ui.windows.notification;
using ni.utils;
using ni.events;
using ni.game.logic;
using ni.tween;
using ni.tween.ease;
using rescueteam.ui;
using App;
using App.Processing;
using Collections;
using Components;
using Core;
using Spots;
using WorkNodes;
using Entity = Core.Entity;

namespace rescueteam
{
    public class RescueTeamLevel : TimeManagerLevel
    {
        /// <summary>
        /// The reminder and notification keys are looked up in the generic notification data by
        /// fireCommonNotification; deliveryarea is used as a blackboard label instead.
        /// </summary>
        public static readonly Str str_notification_no_electricity = Str.create("notification_no_electricity");
        public static readonly Str str_reminder_recruitment = Str.create("reminder_recruitment");
        public static readonly Str str_reminder_delivery = Str.create("reminder_delivery");
        public static readonly Str str_reminder_upgrade = Str.create("reminder_upgrade");
        public static readonly Str str_deliveryarea = Str.create("deliveryarea");
        /// <summary>
        /// Static, so both holders are created on the first level load and reused by later levels;
        /// each load activates them and the destroy handler deactivates them.
        /// </summary>
        private static BirdsHolder myGullHolder = null;
        private static BirdsHolder myEagleHolder = null;
        /// <summary>
        /// Entities currently without electricity, with no duplicates; the electricity reminder
        /// shows a notification only while this list is non-empty.
        /// </summary>
        private readonly List<Entity> myNoElectricityList = new List<Entity>();
        /// <summary>
        /// Job handles returned by Schedule, kept so the destroy handler can cancel them.
        /// </summary>
        private int myElectricityReminderJob;
        private int myReinforcementReminderJob;
        private int myDeliveryReminderJob;
        private int myUpgradeReminderJob;
        /// <summary>
        /// Set when a loss event has just shown the no-electricity notification; the next
        /// electricity reminder run skips once and clears it, so the two do not show back to back.
        /// </summary>
        private bool isForcedNotificationShown = false;
        private ni.events.IListenerHolder myElectricityAddedListener;
        private ni.events.IListenerHolder myElectricityLostListener;
        private ni.events.IListenerHolder myNotificationUnbindListener;
        /// <summary>
        /// Worker name to sound name; workers not in the map queue no accept sound.
        /// </summary>
        private static readonly HashMap<Str, Str> workAcceptedSoundMap = createWorkAcceptedSoundMap();
        /// <summary>
        /// The four stone label lists are parallel: index i pairs stone label i with the destroy,
        /// fire and break target labels of the same index, so all four must keep the same length
        /// and order.
        /// </summary>
        private static List<Str> stoneLabels = new List<Str> { Str.create("stone1"), Str.create("stone2"), Str.create("stone3"),
                                                               Str.create("stone4"), Str.create("stone5"), Str.create("stone6"),
                                                               Str.create("stone7"), Str.create("stone8"), Str.create("stone9") };
        private static List<Str> stoneTargetDestroyLabels = new List<Str> { Str.create("stonetargetdestroy1"), Str.create("stonetargetdestroy2"), Str.create("stonetargetdestroy3"),
                                                                            Str.create("stonetargetdestroy4"), Str.create("stonetargetdestroy5"), Str.create("stonetargetdestroy6"),
                                                                            Str.create("stonetargetdestroy7"), Str.create("stonetargetdestroy8"), Str.create("stonetargetdestroy9") };
        private static List<Str> stoneTargetFireLabels = new List<Str> { Str.create("stonetargetfire1"), Str.create("stonetargetfire2"), Str.create("stonetargetfire3"),
                                                                         Str.create("stonetargetfire4"), Str.create("stonetargetfire5"), Str.create("stonetargetfire6"),
                                                                         Str.create("stonetargetfire7"), Str.create("stonetargetfire8"), Str.create("stonetargetfire9") };
        private static List<Str> stoneTargetBreakLabels = new List<Str> { Str.create("stonetargetbreak1"), Str.create("stonetargetbreak2"), Str.create("stonetargetbreak3"),
                                                                          Str.create("stonetargetbreak4"), Str.create("stonetargetbreak5"), Str.create("stonetargetbreak6"),
                                                                          Str.create("stonetargetbreak7"), Str.create("stonetargetbreak8"), Str.create("stonetargetbreak9") };
        /// <summary>
        /// The shadow rises by this offset over the landing; the landing tween lasts
        /// myHelicopterLandingTime divided by myHelicopterRunSpeedCoeff, 1.4 / 1 = 1.4 with these
        /// values.
        /// </summary>
        private static float myHelicopterAltitude = 1.01f;
        private static float myHelicopterLandingTime = 1.4f;
        private static float myHelicopterRunSpeedCoeff = 1f;

        public delegate void ImpactDelegate(Entity target);

        /// <summary>
        /// Name under which the landing tween is stored on the helicopter's tween component.
        /// </summary>
        private static readonly Str str_landingTween = Str.create("landingTween");

        private static HashMap<Str, Str> createWorkAcceptedSoundMap()
        {
            HashMap<Str, Str> map = new HashMap<Str, Str>(false, "");
            map.Put(RescueTeamStrings.str_veterinarian, Str.create("veterinarian_accept_work"));
            map.Put(RescueTeamStrings.str_doglifeguard, Str.create("dog_happily_barking"));
            map.Put(RescueTeamStrings.str_sapper, Str.create("sapper_accept_work"));
            map.Put(RescueTeamStrings.str_firemantrainee, Str.create("fireman_accept_work"));
            map.Put(RescueTeamStrings.str_fireman, Str.create("fireman_accept_work"));
            map.Put(RescueTeamStrings.str_firehotshot, Str.create("fireman_accept_work"));
            map.Put(RescueTeamStrings.str_patrol, Str.create("patrol_accept_work"));
            map.Put(RescueTeamStrings.str_ranger, Str.create("patrol_accept_work"));
            map.Put(RescueTeamStrings.str_therapist, Str.create("medic_accept_work"));
            map.Put(RescueTeamStrings.str_resuscitator, Str.create("medic_accept_work"));
            map.Put(RescueTeamStrings.str_virologist, Str.create("medic_accept_work"));
            map.Put(RescueTeamStrings.str_boat, Str.create("boat_start"));
            map.Put(RescueTeamStrings.str_mediccar, Str.create("medic_out0"));
            map.Put(RescueTeamStrings.str_firemachine, Str.create("firefighter_out0"));
            map.Put(RescueTeamStrings.str_policecar, Str.create("cop_out0"));
            map.Put(RescueTeamStrings.str_buldozer, Str.create("machine"));
            map.Put(RescueTeamStrings.str_cranemachine, Str.create("construction_crane_apart"));
            return map;
        }

        /// <summary>
        /// Editor mode stops right after enableDD(true), so no birds, reminders, listeners, rock
        /// falls or sounds are set up there; the destroy handler is registered only on this path,
        /// matching what it tears down.
        /// </summary>
        public override void onLoaded()
        {
            base.onLoaded();
            enableDD(true);
            if (GameContext.EditorMode) return;

            if (myEagleHolder == null)
            {
                myEagleHolder = new BirdsHolder();

                myEagleHolder.setup(Str.create("eagle"), SystemStrings.str_run0, 29, 30 * 1000, 60 * 1000, 0.025f, 0.7f, 0.9f);
            }
            myEagleHolder.activate();

            if (myGullHolder == null)
            {
                myGullHolder = new BirdsHolder();

                myGullHolder.setup(Str.create("gull"), SystemStrings.str_run0, 29, 10 * 1000, 60 * 1000, 0.025f, 0.5f, 0.7f);
            }
            myGullHolder.activate();

            // Each run shows the no-electricity notification only while some entity lacks
            // electricity, unless a loss event has just forced it, in which case that run is used
            // up and the flag cleared.
            myElectricityReminderJob = GameContext.gameplayProcessor.Schedule(20000, 
                                                 delegate 
                                                  {
                                                      if (myNoElectricityList.Count > 0)
                                                      {
                                                          if(isForcedNotificationShown)
                                                          {
                                                              isForcedNotificationShown = false;
                                                              return;
                                                          }
                                                          fireCommonNotification(str_notification_no_electricity);
                                                      }
                                                  }, "ElectricityReminder", true, 0, null);
            // Delay comes from randomNormal(240000, 300000); the recruitment reminder shows only
            // when available workers exist.
            myReinforcementReminderJob = GameContext.gameplayProcessor.Schedule(NIMathUtils.randomNormal(4 * 60000, 5 * 60000),
                                                delegate
                                                {
                                                     if(RescueTeamBootManager.getAvailableWorkersCount() > 0)
                                                        fireCommonNotification(str_reminder_recruitment);
                                                }, "ReinforcementReminder", true, 0, null);
            // Shows the delivery reminder only while at least one entity carries the deliveryarea
            // label.
            myDeliveryReminderJob = GameContext.gameplayProcessor.Schedule(NIMathUtils.randomNormal(5 * 60000, 6 * 60000),
                                                delegate
                                                {
                                                    if (BlackboardComponent.GetLabeledEntities(str_deliveryarea).Count > 0)
                                                        fireCommonNotification(str_reminder_delivery);
                                                }, "DeliveryReminder", true, 0, null);
            // Needs a level number above 8, so level 9 or later, and at least one entity labeled
            // for item production.
            myUpgradeReminderJob = GameContext.gameplayProcessor.Schedule(NIMathUtils.randomNormal(270000, 330000),
                                                delegate
                                                {
                                                    if (getLevelNum() > 8 && BlackboardComponent.GetLabeledEntities(SystemStrings.str_itemProduction).Count > 0)
                                                        fireCommonNotification(str_reminder_upgrade);
                                                }, "UpgradeReminder", true, 0, null);

            // Restoring electricity removes the entity, so once all are restored the periodic
            // reminder stays silent.
            myElectricityAddedListener = GameContext.eventRouter.registerListener<ElectricityAddedEvent>( delegate(ElectricityAddedEvent evt)
                                                {
                                                    myNoElectricityList.Remove(evt.myEntity);  
                                                });

            // Only a new loss adds the entity and may show the notification at once; an event for
            // an entity already listed does nothing. While the flag is still set, further losses
            // are recorded but show no extra notification.
            myElectricityLostListener = GameContext.eventRouter.registerListener<ElectricityLostEvent>( delegate(ElectricityLostEvent evt)
                                                {
                                                    if (!myNoElectricityList.Contains(evt.myEntity))
                                                    {
                                                        myNoElectricityList.Add(evt.myEntity);
                                                        if(!isForcedNotificationShown)
                                                        {
                                                            isForcedNotificationShown = true;
                                                            fireCommonNotification(str_notification_no_electricity);
                                                        }                                                        
                                                    }
                                                });
            // Unbinding an entity removes it from the list so it cannot keep the reminder running.
            myNotificationUnbindListener = GameContext.eventRouter.registerListener<ni.events.EntityBindEvent>( delegate(ni.events.EntityBindEvent evt)
                                                {
                                                    if (!evt.myIsBind)
                                                        myNoElectricityList.Remove(evt.myEntity);
                                                });

            // Cancels all four jobs and removes the three listeners; the birds are only
            // deactivated because their holders are static and reused on the next load.
            addDestroyHandler( delegate
                               {
                                  GameContext.gameplayProcessor.Cancel(myElectricityReminderJob);
                                  GameContext.gameplayProcessor.Cancel(myReinforcementReminderJob);
                                  GameContext.gameplayProcessor.Cancel(myDeliveryReminderJob);
                                  GameContext.gameplayProcessor.Cancel(myUpgradeReminderJob);
                                  myElectricityAddedListener.unlisten();
                                  myElectricityLostListener.unlisten();
                                  myNotificationUnbindListener.unlisten();
                                  myEagleHolder.deactivate();
                                  myGullHolder.deactivate();
                                  RescueTeamBuildingCreationManager.sys_reset();
                               }, null);
            // Rock falls read the stone labels now, so only entities labeled at load time act as
            // triggers.
            initializeRockFall();
            addSoundListeners();
        }

        /// <summary>
        /// Any building creation in progress is cancelled before the base class saves the
        /// checkpoint.
        /// </summary>
        public override void saveCheckPoint(ActionHandler afterSaveDelegate = null)
        {
            RescueTeamBuildingCreationManager.cancelCreating(false);
            base.saveCheckPoint(afterSaveDelegate);
        }

        /// <summary>
        /// Building placement and task completion always queue the same sound; worker events queue
        /// one only for mapped names.
        /// </summary>
        private void addSoundListeners()
        {
            listenEvents(delegate(WorkerNameEvent evt)
            { 
                if (workAcceptedSoundMap.ContainsKey(evt.worker)) 
                    GameContext.audioManager.QueueSound(workAcceptedSoundMap[evt.worker], false, 8, false); 
            });

            listenEvents(delegate(BuildingPlacedEvent evt) { GameContext.audioManager.QueueSound(Str.create("building_placement_complete"), false, 8, false); });

            listenEvents(delegate(TaskCompletedEvent evt) { GameContext.audioManager.QueueSound(Str.create("task_done"), false, 8, false); });
        }

        /// <summary>
        /// Names with no entry in the generic notification data are ignored without error.
        /// </summary>
        private static void fireCommonNotification(ni.utils.str.Str notificationName)
        {
            ni.ui.windows.notification.NotificationData data = GameContext.GetBootManager().getGameDataModel().getGenericNotificationData().GetEntry(notificationName);
            if (data != null)
                NotificationManager.tryInitializeNotificationWindow(data, null);
        }

        protected override void onEntityLoaded(int layer, Entity entity)
        {
            base.onEntityLoaded(layer, entity);
            if (GameContext.EditorMode) return;
        }

        /// <summary>
        /// For each stone index, every entity carrying that stone label gets a listener; when work
        /// on that exact entity finishes, the entities carrying the matching target labels are hit.
        /// Because causalEntity and the three labels are declared inside the loops, each delegate
        /// captures its own values.
        /// </summary>
        private void initializeRockFall()
        {
            for (int i = 0; i < stoneLabels.Count; i++)
            {
                List<Entity> stones = BlackboardComponent.GetLabeledEntities(stoneLabels[i]);
                Str targetDestroyLabel = stoneTargetDestroyLabels[i];
                Str targetFireLabel = stoneTargetFireLabels[i];
                Str targetBreakLabel = stoneTargetBreakLabels[i];

                for(int j = 0; j < stones.Count; j++)
                {
                    Entity causalEntity = stones[j];

                    listenEvents(delegate(FinishWorkOnItemEvent evt)
                    {
                        // Targets are looked up when the event fires, not at load time, so labels
                        // added later still count. Removing the target label before launching
                        // means a second finish event for the same stone finds no target to hit
                        // again.
                        if (evt.myEntity.Equals(causalEntity))
                        {
                            List<Entity> targetsDestroy = BlackboardComponent.GetLabeledEntities(targetDestroyLabel);
                            List<Entity> targetsFire = BlackboardComponent.GetLabeledEntities(targetFireLabel);
                            List<Entity> targetsBreak = BlackboardComponent.GetLabeledEntities(targetBreakLabel);

                            for (int k = targetsDestroy.Count - 1; k >= 0; k--)
                            {
                                Entity target = targetsDestroy[k];
                                BlackboardComponent labelComponent = target.getComponent<BlackboardComponent>(BlackboardComponent.index);
                                labelComponent.RemoveLabel(targetDestroyLabel);
                                // The impact action is stored on the target's blackboard before
                                // its rock is launched; the three loops differ only in the label
                                // removed and the action stored: destroy, fire or break.
                                labelComponent.SetStr(RescueTeamStrings.str_actionOnImpact, RescueTeamStrings.str_destroy);
                                launchRock(target); 
                            }

                            for (int k = targetsFire.Count - 1; k >= 0; k--)
                            {
                                Entity target = targetsFire[k];
                                BlackboardComponent labelComponent = target.getComponent<BlackboardComponent>(BlackboardComponent.index);
                                labelComponent.RemoveLabel(targetFireLabel);
                                labelComponent.SetStr(RescueTeamStrings.str_actionOnImpact, RescueTeamStrings.str_fire);
                                launchRock(target);
                            }

                            for (int k = targetsBreak.Count - 1; k >= 0; k--)
                            {
                                Entity target = targetsBreak[k];
                                BlackboardComponent labelComponent = target.getComponent<BlackboardComponent>(BlackboardComponent.index);
                                labelComponent.RemoveLabel(targetBreakLabel);
                                labelComponent.SetStr(RescueTeamStrings.str_actionOnImpact, RescueTeamStrings.str_break);
                                launchRock(target);
                            }
                        }
                    });
                }
            }
        }

        public override void applyStartValues()
        {
            base.applyStartValues();
        }

        /// <summary>
        /// Moves the helicopter from its current position to the target's dot over one linear
        /// tween, holding speed at 0 until the tween completes and speedDelegateOnFinish is
        /// applied. landingDistance shifts only the final x: with x0 = 2, target x = 5 and
        /// landingDistance = 0.5, x is 3.75 halfway and ends at 5.5.
        /// </summary>
        public static void helicopterLanding(Core.Entity helicopter, float speedDelegateOnFinish, Core.Entity target, Str dotName = null,
                                             float landingDistance = 0, ActionHandler complete = null)
        {
            MeshAnimatorComponent meshAnimatorComponent = helicopter.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
            BaseObject shadow = meshAnimatorComponent.GetMeshAnimator().getShadow();
            // Without a shadow the tween skips the shadow update, so the zero vector is never
            // applied.
            UnityEngine.Vector3 shadowOriginalPosition = shadow == null ? new UnityEngine.Vector3() : shadow.transform.localPosition;

            EntityTransform transformDataComponent = helicopter.getComponent<EntityTransform>(EntityTransform.index);
            SpeedComponent speedComponent = helicopter.getComponent<SpeedComponent>(SpeedComponent.index);
            speedComponent.SetExactSpeed(0);

            float x0 = transformDataComponent.GetX();
            float y0 = transformDataComponent.GetY();
            // мы не можем менять позицию таргета, поэтому берём его позицию конечной точкой
            UnityEngine.Vector3 targetPos = DotsComponent.GetDotPosition(target, dotName);

            // The tween value runs from 0 to 1; x and y are interpolated from the start position,
            // and the shadow's local y rises from its original value by up to myHelicopterAltitude
            // while its x and z stay put.
            ITween t = new Tween(myHelicopterLandingTime / myHelicopterRunSpeedCoeff,
                                 0, 1, new TweenEaseFunc(EaseLinear.easeNone), 
                                 delegate(float value)
                                 { 
                                     float a = value;
                                     transformDataComponent.SetX(x0 + a * (targetPos.x - x0 + landingDistance));
                                     transformDataComponent.SetY(y0 + a * (targetPos.y - y0));
                                     if(shadow != null)
                                     {
                                         shadow.transform.localPosition = new UnityEngine.Vector3(shadowOriginalPosition.x,
                                                                                                  shadowOriginalPosition.y + a * myHelicopterAltitude,
                                                                                                  shadowOriginalPosition.z);
                                     }
                                 });
            TweenEngine.addTween(t);
            // The completion delegate restores the speed first and then runs the optional complete
            // callback.
            t.setTweenCompletedDelegate( delegate {speedComponent.SetExactSpeed(speedDelegateOnFinish);
                                                   if(complete != null)
                                                    complete.Invoke(); });

            EntityUtils.addTweenToTweenComponent(helicopter, str_landingTween, t, false);
            // The landing sound plays when the landing starts, not when it ends.
            GameContext.audioManager.PlaySoundByName("heli_stop", false, 0, false);
        }

        /// <summary>
        /// Acts only when the character's blackboard holds a luggage entity. The luggage is placed
        /// at the target's spawn_character dot when a target is given, otherwise it stays where it
        /// is; either way it is marked canGoHome and the reference is removed from the carrier, so
        /// a second call finds nothing to drop.
        /// </summary>
        public void dropLuggage(SendCharacterToBaseEvent evt)
        {
            BlackboardComponent entityVariablesComponent = evt.myEntity.getComponent<BlackboardComponent>(BlackboardComponent.index);
            Entity luggage = entityVariablesComponent.GetEntity(RescueTeamStrings.str_luggage);
            if (luggage != null)
            {
                if (evt.myTarget != null)
                    UnitsManager.placeEntityAtDot(luggage, SystemStrings.str_spawn_character, evt.myTarget, false, 0, 0, 0);

                luggage.getComponent<BlackboardComponent>(BlackboardComponent.index).SetString(RescueTeamStrings.str_canGoHome, "yes");
                GameObjectDescriptorManager.bindFeature(luggage, RescueTeamStrings.str_canGoHome, true);
                entityVariablesComponent.RemoveValue(RescueTeamStrings.str_luggage);
                
                // Showing the luggage and firing SpotUnblockedEvent are deferred to a job
                // scheduled with delay 0 rather than done here.
                GameContext.jobProcessor.Schedule(0, 
                                               delegate
                                               {
                                                    EntityUtils.showEntity(true, luggage);
                                                    GameContext.eventRouter.fireEvent(new SpotUnblockedEvent());
                                               }, "ShowHelicopterLuggageJob", false, 0, null);
            }
        }

        /// <summary>
        /// Durations come from GameConfig per booster name; remove.blockers and upgrade.production
        /// fall through to 0, and any unknown name also returns 0.
        /// </summary>
        public override int getBoosterDurationInMilliseconds(Str boosterName)
        {
            switch (boosterName.String)
            {
                case "booster.gather": return GameConfig.BoosterGatherAmuletTime();
                case "booster.remove.blockers":
                case "booster.upgrade.production": return 0;
                case "booster.runspeed": return GameConfig.BoosterRunspeedAmuletTime();
                case "booster.jobspeed": return GameConfig.BoosterJobspeedAmuletTime();
                case "booster.worker.runspeed": return GameConfig.BoosterWorkerRunspeedAmuletTime();
                case "booster.worker.jobspeed": return GameConfig.BoosterWorkerJobspeedAmuletTime();
                case "booster.worker.add": return GameConfig.BoosterWorkerAddAmuletTime();
                case "booster.produce": return GameConfig.BoosterProduceAmuletTime();
                case "booster.productionspeed": return GameConfig.BoosterProductionspeedAmuletTime();
            }
            return 0;
        }

        /// <summary>
        /// While a building is being created, its position is updated against this level on every
        /// update event.
        /// </summary>
        protected override void onUpdateEvent()
        {
            base.onUpdateEvent();
            Entity createdEntity = BuildingCreationManager.getCreatedEntity();
            if (createdEntity != null)
                BuildingCreationManager.setBuildingPosition(createdEntity, this);
        }

        /// <summary>
        /// Spawns an armageddon animator entity above the target and sends it along a
        /// one-checkpoint path to the target's position at speed 0.5, with a pathFollowing main
        /// thought; the target is stored under meteorTarget in the new entity's blackboard.
        /// </summary>
        private void launchRock(Entity target)
        {
            EntityTransform targetTdC = target.getComponent<EntityTransform>(EntityTransform.index);

            MeshAnimator animator = AnimatorRegistry.createFromJson<MeshAnimator>(RescueTeamStrings.str_armageddon);
            animator.setSequence(animator.getDefaultSequence());

            Entity newEntity = animator.getEntity();
            EntityTransform tdC = newEntity.getComponent<EntityTransform>(EntityTransform.index);
            tdC.SetBaseObject(animator);
            tdC.SetAutoUpdate(true);
            newEntity.getComponent<AnimationComponent>(AnimationComponent.index).SetUpdateEnabled(true);

            BlackboardComponent varC = newEntity.getComponent<BlackboardComponent>(BlackboardComponent.index);
            varC.SetEntity(RescueTeamStrings.str_meteorTarget, target);
            varC.SetName(RescueTeamStrings.str_armageddon);

            tdC.SetLayer(20);
            addChild(animator, UnityEngine.Vector3.zero);
            tdC.SetXYAngle(330);
            // The start point is at y = 7, shifted in x by (7 - targetY) / tan 60 so the straight
            // path to the target keeps a 60 degree slope; a target at (3, 1) gives a start near
            // (6.46, 7).
            tdC.SetPositionXY(targetTdC.GetX() + (7 - targetTdC.GetY()) / NIMathUtils.TAN_60, 7);
            tdC.ApplyChanges();
            newEntity.addComponent(GameContext.entityEngine.getComponent<GameplayTimeComponent>());
            GameObjectDescriptorComponent descriptionC = newEntity.getOrAddComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            GameContext.gameObjectDescriptorManager.bindEntity(newEntity, RescueTeamStrings.str_armageddon);

            newEntity.getOrAddComponent<PathFollowerComponent>(PathFollowerComponent.index);
            SpeedComponent speedComponent = newEntity.getOrAddComponent<SpeedComponent>(SpeedComponent.index);
            speedComponent.SetExactSpeed(0.5f);

            UnityEngine.Vector2 pos = targetTdC.GetPosition2D();
            PathFollowerComponent pathFollowerComponent = newEntity.getComponent<PathFollowerComponent>(PathFollowerComponent.index);
            // Clearing the trip before adding the checkpoint leaves the target position as the
            // only node.
            pathFollowerComponent.ClearTrip();
            pathFollowerComponent.SetIsFollowing(true);
            pathFollowerComponent.AddCheckpoint(new SpotNode(-1, pos.x, pos.y, 0.1f, 20, null, true));

            newEntity.getOrAddComponent<ThoughtComponent>(ThoughtComponent.index).SetupMainThought(descriptionC.GetGameObjectDescriptor().getRole(), SystemStrings.str_pathFollowing);
        }

        /// <summary>
        /// Booster strengths are read from GameConfig on each access; the booster count adds one to
        /// the configured count.
        /// </summary>
        protected override float myBoosterRunspeedValue { get { return GameConfig.BoosterRunspeed(); } }
        protected override float myBoosterJobspeedValue { get { return GameConfig.BoosterJobspeed(); } }
        protected override float myBoosterProductionspeedValue { get { return GameConfig.BoosterProductionspeed(); } }
        protected override float myBoosterWorkerRunspeedValue { get { return GameConfig.BoosterWorkerRunspeed(); } }
        protected override float myBoosterWorkerJobspeedValue { get { return GameConfig.BoosterWorkerJobspeed(); } }
        protected override int myBoostersCount { get { return GameConfig.BoostersCount() + 1; } }

        /// <summary>
        /// Reuses the boot manager's main UI window instead of creating one, and destroys it with
        /// the level.
        /// </summary>
        protected override void createLevelUI()
        {
            myLevelMainUIWindow = GameContext.GetBootManager().getLevelMainUIWindow();
            addDestroyHandler(() => myLevelMainUIWindow.destroy(), null);
        }
        
    }
}
