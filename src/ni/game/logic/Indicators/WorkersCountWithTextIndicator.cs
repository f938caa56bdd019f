/*
 * A worker-count indicator that shows the count as text. It counts only the workers that are at
 * the base and hides itself when there are none.
 */
using Components;
using Core;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.gameresources.events;
using ni.utils.str;
using UnityEngine;
using ni.animation;

namespace ni.game.logic.Indicators
{
    public class WorkersCountWithTextIndicator : WorkersCountIndicator
    {
        private readonly TextObjectTMP myWorkerCountText;

        private static readonly Str workerCount = Str.create("workersCount");

        public WorkersCountWithTextIndicator(WorkerBase workerBase, Str indicatorName, Str indicatorDot) : base(workerBase, indicatorName, indicatorDot)
        {
            // Looks up the text part named workersCount inside the indicator animation. The cast
            // throws if that part is not a TextObjectTMP.
            myWorkerCountText = (TextObjectTMP)myIndicatorMA.getPart(workerCount);
        }

        public override void update()
        {
            // Subtracts the role's out-of-base workers that belong to this base. For example, 5
            // workers with 2 away shows x3, while a result of 0 hides the animation instead of
            // showing x0.
            var cobriadirEntities = UnitWorkComponent.GetWorkersOutOfBase(myWorkerBase.WorkerRole);
            var amountOfWorkers = myWorkerBase.Workers.GetCount();
            for (int i = 0; i < cobriadirEntities.GetCount(); i++)
            {
                if (myWorkerBase.contains(cobriadirEntities.GetItem(i)))
                {
                    amountOfWorkers--;
                }
            }
            if (amountOfWorkers == 0)
            {
                myIndicatorMA.setActive(false);
            }
            else
            {
                myIndicatorMA.setActive(true);
                myWorkerCountText.setTextAsIs("x" + amountOfWorkers);
            }
        }
    }
}
