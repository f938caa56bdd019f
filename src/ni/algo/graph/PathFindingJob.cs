/*
 * Runs path-finding work in two steps: a background step queued on the path finder, then a
 * follow-up callback scheduled on the job processor. Each started job is tracked so it can be
 * cancelled and counted. Job ids go into a static set shared by all instances and into a
 * per-instance set, and a start-to-sub-job map lets stopping a job also cancel its pending
 * follow-up. On top of this, impassable paths are shown: a passability check finds blockers and
 * makes them pulse, then colored waypoints are laid along a route through blocker spots and
 * removed by a later job. waitForFinish runs a delegate once no tracked job remains.
 */
using System.Collections.Generic;
using ni.algo.graph;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.utils.debug;
using UnityEngine;
using ni.events;
using ni.game.based;
using App;
using App.Processing;
using Events;
using Collections;
using Core;
using Components;
using Entity = Core.Entity;
using TweenRegistry = Components.TweenRegistry;

namespace ni.algo.graph {
  public partial class PathFindingJob {

    /// <summary>
    /// Invoked whenever FindingProcess changes value.
    /// </summary>
    private readonly ListenerSet myListeners = new ListenerSet();
    /// <summary>
    /// Ids of jobs started through this instance, so cancelPathFinding stops only its own; always
    /// changed together with myStartJobs under myLock.
    /// </summary>
    private readonly PooledList<int> myStartLocalJobs = new PooledList<int>(4, false, "");

    public PathFindingJob() {
    }
    PathFindingProcess myFindingProcess;
    /// <summary>
    /// Guards myStartJobs, myStartLocalJobs and myJobsMap, which both the background step and the
    /// follow-up change through _sys_stopJob.
    /// </summary>
    static readonly object myLock = new object();
    /// <summary>
    /// Ids of jobs started by any instance; its count feeds getJobsCount and so decides when
    /// checkFinish runs the wait delegate.
    /// </summary>
    static readonly PooledList<int> myStartJobs = new PooledList<int>(4, true, "PathFindingJob.myStartJobs");
    /// Map from start pathfinder job to current sub job.
    static readonly KeyedRegistry<int, int> myJobsMap = new KeyedRegistry<int, int>(true, "PathFindingJob.myJobsMap");

    /// <summary>
    /// Id returned by queueAsyncJob for the latest impassable-path request, stopped before the next
    /// one is queued; -1 before the first request.
    /// </summary>
    static int myCurrentJobId = -1;

    /// <summary>
    /// Clears any shown impassable path, its pending waypoint jobs and its removal job whenever a
    /// level unloads.
    /// </summary>
    static PathFindingJob() {
      GameContext.eventRouter.registerListener<LevelUnLoadedEvent>(new EventCallback<LevelUnLoadedEvent>(evt => {
        destroyImpossiblePath();
      }));
    }

    /// <summary>
    /// Runs request in the background and, only if it returns true, result on the job processor.
    /// The job is tracked from the moment its id arrives, and every exit path calls _sys_stopJob:
    /// after result, when request returns false, or when the background step throws.
    /// </summary>
    public void queueJob(ConditionCheck request, JobCallback result) {
      // Set by the id callback given to queueAsyncJob and read by both closures.
      int startJob = 0;
      GameContext.pathFinder.queueAsyncJob(new ActionHandler(
          () => {
            try {
              if (!request()) {
                _sys_stopJob(startJob);
                return;
              }
              GameContext.jobProcessor.Schedule(0, new JobCallback(
                  () => {
                    try {
                      result();
                    } finally {
                      _sys_stopJob(startJob);
                    }
                  }
                  ), "pathFindingResult", false, 0, subJob => {
                    // Records the follow-up's id so stopping the job early also cancels it.
                    _sys_subJob(startJob, subJob);
                  });
            } catch {
              // A throwing background step still leaves tracking before the exception is rethrown.
              _sys_stopJob(startJob);
              throw;
            }
          }
          ), job => {
            startJob = job;
            _sys_startJob(startJob);
          }, 0
          );
    }

    void _sys_startJob(int startJob) {
      lock (myLock) {
        myStartJobs.add(startJob);
        myStartLocalJobs.add(startJob);
      }
    }

    void _sys_subJob(int startJob, int subJob) {
      lock (myLock) {
        myJobsMap.set(startJob, subJob);
      }
    }

    /// <summary>
    /// Ends the job that started as startJob: its background step is cancelled if it has not run
    /// yet, and so is its main-thread step, and the job is forgotten. Once no job is left, the
    /// delegate given to waitForFinish runs.
    /// </summary>
    void _sys_stopJob(int startJob) {
      lock (myLock) {
        GameContext.pathFinder.stopPathFinding(startJob);
        if (myJobsMap.has(startJob)) {
          GameContext.jobProcessor.Cancel(myJobsMap.Get(startJob));
          myJobsMap.Remove(startJob);
        }
        myStartJobs.Remove(startJob);
        myStartLocalJobs.Remove(startJob);
      }
      // Runs after the lock is released; getJobsCount takes the same lock again.
      checkFinish();
    }

    /// <summary>
    /// Same two-step pattern as queueJob: the background step tests whether path is passable under
    /// costThreshold and collects blockers, then resultHandler gets both on the job processor.
    /// </summary>
    void queueCheckPathPassable(Entity workerBaseEntity, PooledList<SpotNode> path, float costThreshold, CheckPathPassabilityResult resultHandler) {
      int startJob = 0;
      GameContext.pathFinder.queueAsyncJob(new ActionHandler(() => {
        try {
          IIndexedCollection<Entity> blockers;
          var isPassable = PathFinderServer.isPathPassable(workerBaseEntity, path, costThreshold, out blockers);
          GameContext.jobProcessor.Schedule(0, new JobCallback(() => {
            try {
              resultHandler(isPassable, blockers);
            }
            finally {
              _sys_stopJob(startJob);
            }
          }), "response", false, 0, subJob => {
            _sys_subJob(startJob, subJob);
          });
        } catch {
          _sys_stopJob(startJob);
          throw;
        }
      }), job => {
        startJob = job;
        _sys_startJob(startJob);
      }, 0);
    }

    static readonly ni.utils.str.Str str_wrongpoint = ni.utils.str.Str.create("wrongpoint");
    static readonly Vector4 redRGBT = new Vector4(1.0f, 0f, 0f, 0.75f);
    static readonly Vector4 greenRGBT = new Vector4(0f, 1.0f, 0f, 0.75f);
    static readonly ni.utils.str.Str str_waypoint = ni.utils.str.Str.create("waypoint");

    static readonly PathFindingJob checkPathPassableJob = new PathFindingJob();
    static readonly PathFindingJob showImpassablePathJob = new PathFindingJob();
    static readonly HashSet<Entity> usedSpotNode = new HashSet<Entity>();
    static int myShowImpassablePath = 0;
    static bool bRedFlagForShowImpassablePath = false;
    static readonly List<int> myCreateImpassablePath = new List<int>();
    static readonly List<Entity> myImpossiblePath = new List<Entity>();
    static readonly List<ni.tween.ITween> myBlockersTweens = new List<ni.tween.ITween>();

    /// <summary>
    /// Replaces any earlier request. A path between the two positions is sought in the background;
    /// if one exists but from and to are not connected at this threshold, the route is shown as
    /// impassable and CantDoActionsEvent is fired for workRequest.
    /// </summary>
    public void showImpassablePath(Entity workerBaseEntity, WorkOrder workRequest,
      Entity from, 
      Entity to,
      Vector2 fromPosition,
      Vector2 toPosition,
      int thresholdIndex) {
      int startJob = 0;
      // Stops the previous request's job; on the first call the id is still -1.
      _sys_stopJob( myCurrentJobId );

      myCurrentJobId = GameContext.pathFinder.queueAsyncJob(
        new ActionHandler(() => {
          try {
            var costThreshold = SpotManager.getThresholdByIndex(thresholdIndex);
            int unusedResult;
            var path = PathFinderServer.runPathFinding(null,
              fromPosition,
              toPosition,
              thresholdIndex,
              out unusedResult,
              null,
              true );          
            // Without a route even between the positions there is nothing to show, so the job just
            // ends.
            if (path.GetCount() == 0) {
              _sys_stopJob(startJob);
              return;
            }
            GameContext.jobProcessor.Schedule(0, new JobCallback(() => {
              try {
                if (!PathFinderServer.isPathExist(from, to, thresholdIndex, null, true, null)) {
                  showImpassablePath(workerBaseEntity, path, thresholdIndex, costThreshold);
                  GameContext.eventRouter.fireEvent(new CantDoActionsEvent(workRequest));
                }
              } finally {
                _sys_stopJob(startJob);
              }

            }
            ), "showImpassablePath", false, 0, subJob => {
              _sys_subJob(startJob, subJob);
            });
          } catch {
            _sys_stopJob(startJob);
            throw;
          }
        }
        ), job => {
          startJob = job;
          _sys_startJob(startJob);
        }, 0
      );
    }

    /// <summary>
    /// Schedules the marker for index with a time of 2 * index, so index 3 gets 6. The id is kept
    /// so destroyImpossiblePath can cancel markers not yet created.
    /// </summary>
    static void createWayPoint(Entity workerBaseEntity, List<SpotNode> path, int index, float costThreshold) {
      var timeOrder = GameContext.jobProcessor.Schedule(2 * index, new JobCallback(() => {
        _createWayPoint(workerBaseEntity, path, index, costThreshold);
      }), "show waypoints", false, 0, null);
      myCreateImpassablePath.Add(timeOrder);
    }

    /// <summary>
    /// Creates one marker entity at the node's position, colored red or green, and starts a tween
    /// whose timing argument grows toward the end of the path.
    /// </summary>
    static void _createWayPoint(Entity workerBaseEntity, List<SpotNode> path, int index, float costThreshold) {
      var obstacleEntity = ni.utils.EntityUtils.createEntityForAnimator(str_wrongpoint, -1, ni.game.logic.SystemStrings.str_idle0, null, ni.animation.mesh.SequenceSwitchType.Normal, null);
      BaseObject baseObject = obstacleEntity.get<EntityTransform>(EntityTransform.index).GetBaseObject();
      SpotNode symbol = path[index];
      Vector3 spotCenter = symbol.getPositionAsVector3();
      // A node is red when its cost reaches the threshold and it carries no cost for the worker
      // entity; once one marker turns red, the flag makes every marker created after it red too.
      if (bRedFlagForShowImpassablePath || (symbol.Cost >= costThreshold && !symbol.hasCostForEntity(workerBaseEntity))) {
        baseObject.RGBT = redRGBT;
        bRedFlagForShowImpassablePath = true;
      }
      else {
        baseObject.RGBT = greenRGBT;
      }
      baseObject.updateShader();

      myImpossiblePath.Add(obstacleEntity);

      LevelObject.getLevelObject().addChild(baseObject, spotCenter, false);

      // Paths of five or fewer nodes use 1.0. Longer ones use 0.4 below 60% of the count and then
      // rise linearly: with 10 nodes offst is 6, index 3 gets 0.4, and index 8 gets 0.4 + 2 * 0.15
      // = 0.7.
      float timeValue = 1.0f;
      if (path.Count > 5) {
        int offst = (int)(path.Count * 0.6f);
        if (offst > index) {
          timeValue = 0.4f;
        } else {
          int diff = path.Count - offst;
          timeValue = 0.4f + ((index - offst) * (0.6f / diff));
        }
      }

      var tweenComponent = obstacleEntity.get<TweenRegistry>(TweenRegistry.index);
      if (tweenComponent != null) {
        var tween = ni.tween.TweenEffects.createEntityTween(obstacleEntity, 0.2f, timeValue, true, true);
        if (tween != null) {
          ni.tween.TweenEngine.addTween(tween);
          tweenComponent.AddTween(str_waypoint, tween);
        }
      }
    }

    /// <summary>
    /// Undoes everything a display leaves: the scheduled removal job, waypoint jobs not yet run,
    /// and marker entities still alive. Each part checks its own state, so calling it with nothing
    /// shown does nothing.
    /// </summary>
    static void destroyImpossiblePath() {
      if (myShowImpassablePath > 0) {
        GameContext.jobProcessor.Cancel(myShowImpassablePath);
        myShowImpassablePath = 0;
      }
      if (myCreateImpassablePath.Count > 0) {
        for (int i = 0; i < myCreateImpassablePath.Count; i++) {
          int timeOrder = myCreateImpassablePath[i];
          GameContext.jobProcessor.Cancel(timeOrder);
        }
        myCreateImpassablePath.Clear();
      }
      for (int i = 0; i < myImpossiblePath.Count; i++) {
        var entity = myImpossiblePath[i];
        if (entity.isAlive()) {
          GameContext.entityEngine.destroy(entity);
        }
      }
      myImpossiblePath.Clear();
    }

    /// <summary>
    /// Cancels pending work of the display job, then checks passability in the background. If the
    /// path is blocked, blocker entities pulse, a route is rebuilt through the spots nearest to
    /// spot-blocking entities on path, and waypoints are laid along it. path itself is cleared and
    /// refilled with that route.
    /// </summary>
    static void showImpassablePath(Entity workerBaseEntity, PooledList<ni.game.spots.SpotNode> path, int thresholdIndex, float costThreshold) {
      Guard.NullArgument(path, "path");

      showImpassablePathJob.cancelPathFinding(PathFindingProcess.None);
      checkPathPassableJob.queueCheckPathPassable(workerBaseEntity, path, costThreshold, (isPassable, blockers) => {
        destroyImpossiblePath();
        if (!isPassable) {
          // Найдем всех препятствующих проходу и выделим их особым образом
          for (var i = 0; i < myBlockersTweens.Count; i++) {
            var blockerTween = myBlockersTweens[i];
            blockerTween.finalise(false);
            blockerTween.destroy(false);
          }
          myBlockersTweens.Clear();
          if (blockers != null) {
            for (var i = 0; i < blockers.GetCount(); i++) {
              var blocker = blockers.GetItem(i);
              // A pulse tween already stored under the blocker key is reused; otherwise one is
              // created and stored for later displays.
              var tween = ni.utils.EntityUtils.getTweenFromTweenComponent(blocker, ni.tween.TweenEffects.str_pulseScaleForBlockerEntityEffect);
              if (tween == null) {
                tween = ni.tween.TweenEffects.pulseScaleForClickedEntityEffect(blocker, true);
                ni.utils.EntityUtils.addTweenToTweenComponent(blocker, ni.tween.TweenEffects.str_pulseScaleForBlockerEntityEffect, tween, false);
              }
              tween.rewind();
              ni.tween.TweenEngine.addTween(tween);
              myBlockersTweens.Add(tween);
            }
          }


          // Найдем все препятствия на пути и добавим метку для них
          usedSpotNode.Clear();
          var blockersList = new PooledList<SpotNode>(4, false, "");
          for (int i = 0; i < path.GetCount(); i++) {
            var node = path.GetItem(i);
            var nodeCost = node.getCostForRoomSeparators();
            if (nodeCost >= costThreshold) {
              var costProviders = node.getCostProviders();
              for (var j = 0; j < costProviders.GetCount(); j++) {
                var costProvider = costProviders.GetItem(j);
                var entity = costProvider.myEntity;
                if (!usedSpotNode.Contains(entity)) {
                  usedSpotNode.Add(entity);
                  if (costProvider.myCost >= costThreshold) {
                    var spotEntityComponent = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
                    // The first unchecked provider of a node whose own cost reaches the threshold
                    // and which is a spot blocker adds its nearest spot. The node's remaining
                    // providers, from j on, are then marked used and the node is left.
                    if (spotEntityComponent != null && spotEntityComponent.IsSpotBlocker()) {
                      var dangerSpot = SpotManager.findNearestSpot((Vector3)entity.get<EntityTransform>(EntityTransform.index).GetPosition2D());
                      if (dangerSpot != null)
                        blockersList.add(dangerSpot);
                      for (; j < costProviders.GetCount(); j++) {
                        costProvider = costProviders.GetItem(j);
                        usedSpotNode.Add(costProvider.myEntity);
                      }
                      break;
                    }
                  }
                }
              }
            }
          }

          // The first and last nodes are read below, so an empty path stops here.
          if (path.GetCount() == 0) {
            UnityEngine.Debug.LogError("Path is empty in showImpassablePath!");
            return;
          }
          var nodeStart = path.GetItem(0);
          // The original last node closes the list, so the rebuilt route ends where the original
          // did; path is then emptied to receive that route.
          blockersList.add(path.GetItem(path.GetCount() - 1));
          path.clear();

          showImpassablePathJob.queueJob(
            () => {
              // With only the end node in the list, path stays empty. Each segment runs from the
              // previous stop to the next, and its last node is dropped because the next segment
              // starts there: start to B, then B to end.
              if (blockersList.GetCount() > 1) {
                for (int i = 0; i < blockersList.GetCount(); i++) {
                  var nodeEnd = blockersList.GetItem(i);
                  var path2 = PathFinderServer.runPathFinding(null,
                    nodeStart,
                    nodeEnd,
                    thresholdIndex,
                    null,
                    true,
                    null,
                    null,
                    null);

                  for (int j = 0; j < path2.GetCount() - 1; j++) {
                    var spotNode = path2.GetItem(j);
                    path.add(spotNode);
                  }
                  nodeStart = nodeEnd;
                }
              }

              return true;
            },
            () => {
              // Keeps every fifth node: 23 nodes give indices 0, 5, 10, 15 and 20, so five
              // markers.
              var simplicitePath = new List<SpotNode>(path.GetCount());
              for (int i = 0; i < path.GetCount(); i += 5) {
                simplicitePath.Add(path.GetItem(i));
              }

              for (int i = 0; i < simplicitePath.Count; i++) {
                createWayPoint(workerBaseEntity, simplicitePath, i, costThreshold);
              }
              bRedFlagForShowImpassablePath = false;

              // Removal is timed at 1000 plus 5 per marker, 1025 for five markers; the id is kept
              // so destroyImpossiblePath can cancel it.
              myShowImpassablePath = GameContext.jobProcessor.Schedule(1000 + simplicitePath.Count * 5, new JobCallback(() => {
                myShowImpassablePath = 0;
                destroyImpossiblePath();
              }), "destroy path", false, 0, null);
            }
          );
        }
      });
    }

    public PathFindingProcess FindingProcess {
      get { return myFindingProcess; }
      set {
        bool changed = myFindingProcess != value;
        myFindingProcess = value;
        if (changed) {
          myListeners.InvokeAll ();
        }
      }
    }

    public ListenerSet getListeners() {
      return myListeners;
    }

    /// <summary>
    /// Walks backwards because _sys_stopJob removes each id from myStartLocalJobs during the loop.
    /// </summary>
    public void cancelPathFinding(PathFindingProcess pathFindingProcess = PathFindingProcess.None) {
      for( int i = myStartLocalJobs.GetCount()-1; i >= 0; --i) {
        _sys_stopJob( myStartLocalJobs.GetItem(i) );
      }
      FindingProcess = pathFindingProcess;
    }

    /// <summary>
    /// Only one delegate is kept, and a later call replaces one that has not run. If no job is
    /// tracked, it is queued at once.
    /// </summary>
    public static void waitForFinish(ActionHandler waitDelegate) {
      myWaitDelegate = waitDelegate;
      checkFinish();
    }

    public static int getJobsCount() {
      lock(myLock) {
        return myStartJobs.GetCount();
      }
    }

    delegate void CheckPathPassabilityResult(bool isPassable, IIndexedCollection<Entity> blockers);

    /// <summary>
    /// The delegate is cleared before it is queued, so it runs once. It passes through the path
    /// finder with 2000 as the last argument and then runs on the job processor.
    /// </summary>
    static void checkFinish() {
      if( myWaitDelegate!=null && getJobsCount() == 0) {
        var voidDelegate = myWaitDelegate;
        myWaitDelegate = null;

        GameContext.pathFinder.queueAsyncJob( new ActionHandler( ()=> {
          GameContext.jobProcessor.Schedule(0, new JobCallback(()=> {
            if( voidDelegate != null) {
              voidDelegate();
            }
          }), "run delegate", false, 0, null);
        }), null, 2000 );
      }
    }

    static ActionHandler myWaitDelegate;

    /// <summary>
    /// result is captured, overwritten by the background step, and then passed with to.myLayer to
    /// pathFindingResult; a list given by the caller goes into runPathFinding.
    /// </summary>
    public void queuePathFinding(SpotNode from, SpotNode to, int thresholdIndex, PathFinderServer.PathFindingResult pathFindingResult, PooledList<ni.game.spots.SpotNode> result = null) {
      queueJob(
        () => {
          result = PathFinderServer.runPathFinding(null, from, to, thresholdIndex, result, false, null, null, null);
          return true;
        },
        () => {
          pathFindingResult(result, to.myLayer);
        }
      );
    }
  }
}
