using ni.debug;

using ni.ui;

using ni.ui.windows.notification;

using ni.game;
using ni.game.console;
using ni.game.based;
using ni.game.components;
using ni.game.flow;
using ni.game.gameresources;
using ni.game.gameresources.events;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.utils;
using ni.utils.math;
using ni.utils.attr;
using ni.math;
using ni.algo.graph;
using ni.utils.str;
using ni.utils.func;

using Entitas;
using UnityEngine;
using ni.game.locations;
using ni.game.system.achievements;
using ni.serialization;
using ni.algo;
using ni.algo.enums;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.utils.cls;
using ni.utils.pool;
using ni.utils.update;
using ni.line;
using NodeCanvas.BehaviourTrees;
using ni.game.logic.actions.pathFinding;
using ni.tween;
using ni.utils.color;
using ni.utils.gizmos;
using ni.utils.res;
using NodeState = ni.utils.func.NodeState;
using App.Processing;
using Components;
using Entity = Core.Entity;


namespace ni.game.logic.actions
{
	/// <summary>
	/// Освобождает место воркера на той WorkerBase, на которой он работал
	/// </summary>
	public class FreeWorkerPlaceAction : ActionBase
	{
		/// <summary>
		/// Takes no configuration, so a fresh instance is identical to this one.
		/// </summary>
		public override ActionBase createInstance()
		{
			return new FreeWorkerPlaceAction();
		}

		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			base.process(feature, entity, complete);
			// The entity must carry UnitWorkComponent and a non-null CurrentBase that has
			// WorkerBaseComponent; the lookups that follow assume this.
			var worker = entity.getComponent<UnitWorkComponent>(UnitWorkComponent.index);
			// The base is looked up by the worker's role, because one base entity can hold places
			// for several roles.
			var workerBase = worker.CurrentBase.getComponent<WorkerBaseComponent>(WorkerBaseComponent.index).FindWorkerBase(worker.myRole);
			if (workerBase != null)
			{
				workerBase.removeWorker(entity);
				// CurrentBase is cleared only when a matching base was found; otherwise the worker
				// keeps its old reference.
				worker.CurrentBase = null;
			}
			complete();
			return true;
		}
	}
}
