/*
 * An immobile indicator on a worker base's entity whose animation sequence follows the base's
 * worker count. It listens for worker-busy and workers-at-base-changed events. It refreshes only
 * for events whose role matches the base's current role. remove unlistens both events before the
 * base teardown.
 */
using App;
using Core;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.gameresources.events;
using ni.game.logic.workqueue;
using ni.utils.str;
using UnityEngine;
using ni.animation;

namespace ni.game.logic.Indicators
{
    public class WorkersCountIndicator : Indicator
    {
        protected WorkerBase myWorkerBase;

        protected readonly IListenerHolder myWorkerBusyEventListener;
        protected readonly IListenerHolder myWorkersAtBaseEventListener;

        public override bool IsMoving { get; }

        /// <summary>
        /// The listeners are registered before initialize, and update is not called here, so the
        /// default sequence shows until the first matching event arrives.
        /// </summary>
        public WorkersCountIndicator(WorkerBase workerBase, Str indicatorName, Str indicatorDot) : base(workerBase.Entity, indicatorDot)
        {
            myIndicatorMA = AnimatorRegistry.createFromJson<MeshAnimator>(indicatorName, true);
            myIndicatorMA.setSequence(myIndicatorMA.getDefaultSequence(), SequenceSwitchType.Normal);
            myWorkerBase = workerBase;
            myWorkerBusyEventListener = GameContext.eventRouter.registerListener(delegate (WorkerBusyEvent evt)
            {
                if (evt.ROLE == myWorkerBase.WorkerRole)
                {
                    update();
                }
            });
            myWorkersAtBaseEventListener = GameContext.eventRouter.registerListener(delegate (WorkersAmountAtBaseChangedEvent evt)
            {
                if (evt.ROLE == myWorkerBase.WorkerRole)
                {
                    update();
                }
            });
            initialize();
        }

        /// <summary>
        /// Replacing the base also retargets both listeners, because they read myWorkerBase each
        /// time an event arrives.
        /// </summary>
        public WorkerBase WorkerBase { get => myWorkerBase; set => myWorkerBase = value; }

        public override void update()
        {
            // The worker count itself is passed as the sequence argument.
            myIndicatorMA.setSequence(myWorkerBase.Workers.GetCount(), SequenceSwitchType.Normal);
        }
        public override void remove()
        {
            myWorkerBusyEventListener.unlisten();
            myWorkersAtBaseEventListener.unlisten();
            base.remove();
        }
    }
}
