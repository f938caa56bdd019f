/*
 * A piecewise curve made of child evaluators. Each x goes to the first child whose MaxX is at
 * least x, and to the last child when x is beyond every range, so children must be added in
 * ascending MaxX order.
 */
namespace ni.ai.utility.evaluators {
    using System.Collections.Generic;
    using Animation2;

    public class CompositeEvaluator : Evaluator {
        private readonly List<Evaluator> myEvaluators = new List<Evaluator>();

        public CompositeEvaluator() : base(null) {
        }

        public void addEvaluator(Evaluator evaluator) {
            this.myEvaluators.Add(evaluator);
        }

        /// <summary>
        /// With children ending at 1 and 3, x=2 goes to the second child. x=5 also goes to the
        /// second, which clamps it to 3. An empty list throws.
        /// </summary>
        public override float evaluate(float x) {
            if (this.myEvaluators.Count == 0) {
                throw new GameLoadException("No evaluators");
            }
            if (this.myEvaluators[0].MaxX >= x) {
                return this.myEvaluators[0].evaluate(x);
            }
            for (int i = 1; i < this.myEvaluators.Count; i++) {
                Evaluator evaluator = this.myEvaluators[i];
                if (x <= evaluator.MaxX) {
                    return evaluator.evaluate(x);
                }
            }
            return this.myEvaluators[this.myEvaluators.Count - 1].evaluate(x);
        }
    }
}
