/*
 * A grid object whose lines are sorted into six buckets by step index, plus the current step that
 * selects the active level. GridFactory.BuildGrid fills the buckets and the static lists mySizes
 * and mySteps, which every grid shares. IncreaseStep and DecreaseStep move the current step
 * between 0 and myGridSteps - 1 and recolour the level entered or left. Each change fires the same
 * shared GridStepChangedEvent instance.
 */
using App;
using Collections;
using ni.events;
using ni.game.based;
using ni.ui.controls;
using UnityEngine;

namespace Spots
{
    public class GridObject : BaseObject
    {       
        /// <summary>
        /// The index into myLines and mySizes. It starts at 0, the coarsest level.
        /// </summary>
        private int myCurrentStep;

        /// <summary>
        /// The number of levels built, set by BuildGrid and capped at 6.
        /// </summary>
        public int myGridSteps;

        [System.Runtime.CompilerServices.SpecialName]
        public int GetCurrentStep()
        {
            return myCurrentStep;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetCurrentStep(int step)
        {
            myCurrentStep = step;
            // The same static event object is fired every time, so it carries no data about the
            // new step.
            GameContext.eventRouter.fireEvent(CHANGED_EVENT);
        }

        public override void onObjectCreated()
        {
            // The buckets are emptied before base setup, so a rebuild through BuildGrid starts
            // from empty lists. Each call also builds and attaches a new GridHolder.
            for (int i = 0; i < myLines.Length; i++)
                myLines[i].clear();

            base.onObjectCreated();

            myGridHolder = BaseObjectClass.build(
                "GridHolder", true);

            addChild(myGridHolder);
        }

        public float GetCurrentSize()
        {
            // Reads the shared static list. For example, step 0 returns the built size divided by
            // the square root of 2.
            return mySizes.get(GetCurrentStep());
        }

        public int GetStepIndex()
        {
            return GetCurrentStep();
        }

        public void IncreaseStep()
        {
            // Stops at the last built level. With 6 steps the highest index is 5.
            if (GetCurrentStep() + 1 == myGridSteps)
                return;
            
            int step = GetCurrentStep();
            SetCurrentStep(step + 1);

            // Whitens the level just entered, so every level up to the current one shows white.
            ItemList<Line> 
                myCurrentLines = myLines[GetCurrentStep()];

            for (int i = myCurrentLines.GetCount() - 1;
                 i >= 0; i--)
                SetLineColor(myCurrentLines.get(i),
                    Color.white, 0.5F);
        }

        public void DecreaseStep()
        {
            if (GetCurrentStep() == 0)
                return;
            
            // Puts the level being left back to its palette colour before stepping down. For
            // example, leaving step 2 makes its lines cyan again.
            Color color = myColors[GetCurrentStep()];

            ItemList<Line>
                myCurrentLines = myLines[GetCurrentStep()];

            int i;
            for (i = myCurrentLines.GetCount() - 1;
                 i >= 0; i--)
                SetLineColor(myCurrentLines.get(i), color, 0.2F);

            int step = GetCurrentStep();
            SetCurrentStep(step - 1);
        }

        /// <summary>
        /// Six buckets, matching the six palette colours and the cap in BuildGrid.
        /// </summary>
        public readonly ItemList<Line>[]
            myLines = new ItemList<Line>[]
            {
                new ItemList<Line>(8),
                new ItemList<Line>(8),
                new ItemList<Line>(8),
                new ItemList<Line>(8),
                new ItemList<Line>(8),
                new ItemList<Line>(8)
            };

        public BaseObject myGridHolder;

        protected static readonly ItemList<float>
            mySizes = new ItemList<float>(8);

        protected static readonly ItemList<int>
            mySteps = new ItemList<int>(8);

        private static readonly GridStepChangedEvent
            CHANGED_EVENT = new GridStepChangedEvent();

        public class GridStepChangedEvent :
            AbstractEvent
        {
        }

        /// <summary>
        /// Indexed by step index, so step 0 is white, step 1 magenta, and so on up to step 5 green.
        /// </summary>
        private static readonly Color[] myColors
            = new[] {Color.white, Color.magenta, Color.cyan,
            Color.grey, Color.yellow, Color.green};

        public void AddGridLine(float startX, float startY, 
            float endX, float endY, int step, BaseObject parent)
        {
            // Each level gets its own depth. For example, step 3 gives z = 0.03.
            float z = step * 0.01F;

            // Создаются "верхние" прямые линии
            Line line =
                LineClass.build(Color.green, 0.2F,
                    new Vector3(startX, startY, z),
                    new Vector3(endX, endY, z),
                    0.01F, parent);

            // The line is built green, then set straight away to the palette colour of its step
            // and added to that step's bucket.
            SetLineColor(line,
                myColors[step], 0.2F);

            myLines[step].add(line);
        }

        // меняет цвет
        protected static void SetLineColor(Line line, Color color, float duration)
        {
            line.setColor(color, duration);
        }
    }
}
