/*
 * Detaches the acting unit from the worker base it is assigned to, finding that base by the unit's
 * role on its current base entity.
 */
using ni.game.logic.features;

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
		public override ActionBase createInstance()
		{
			return new FreeWorkerPlaceAction();
		}

		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			base.process(feature, entity, complete);
			var worker = entity.getComponent<UnitWorkComponent>(UnitWorkComponent.index);
			// This needs a UnitWorkComponent whose CurrentBase is set. CurrentBase is cleared only
			// when a base for the role was found.
			var workerBase = worker.CurrentBase.getComponent<WorkerBaseComponent>(WorkerBaseComponent.index).FindWorkerBase(worker.myRole);
			if (workerBase != null)
			{
				workerBase.removeWorker(entity);
				worker.CurrentBase = null;
			}
			complete();
			return true;
		}
	}
}
