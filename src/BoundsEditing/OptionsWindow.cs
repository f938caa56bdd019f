/*
 * Builds a debug info panel for an entity's worker-base component. It logs the entity's used
 * components, then fills a one-column scrolling list with a button for each worker across all of
 * the component's bases. The factory creates the panel, assigns the entity and only then runs
 * onObjectCreated, because creation reads myEntity. Row text is filled in by ProvideWorkerView,
 * which maps a flat row index back to a base and to a worker index within that base.
 */
namespace BoundsEditing
{
    using System;
    using ni.core;
    using ni.game.based;
    using ni.game.based.text;
    using ni.ui;
    using ni.ui.controls;
    using ni.ui.controls.scroll;
    using UnityEngine;
    using Entity = Core.Entity;

    public abstract class WorkerPanelFactory : WorkerPanel
    {
        /// <summary>
        /// Hides the instance SetEntity with a static helper. It creates a new panel with a null
        /// argument, initialises it through InitPanel and returns it.
        /// </summary>
        public static new WorkerPanel SetEntity(global::Core.Entity h)
        {
            WorkerPanel i = startObjectCreation<WorkerPanel>(null);

            InitPanel(i, h);

            return i;
        }

        /// <summary>
        /// The entity must be set before onObjectCreated, since creation reads myEntity and the
        /// component obtained from it.
        /// </summary>
        public static void InitPanel(WorkerPanel h, global::Core.Entity i)
        {
            h.SetEntity(i);
            h.onObjectCreated();
        }
    }

    public class WorkerPanel : global::AnimatorPartsEditor.PolygonInfoPanel
    {
        private global::Components.WorkerBaseComponent myComponent;
        private IGridLayoutControl myWorkers;

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            this.myTitle.setTextAsIs("WorkerBase");

            var components = this.myEntity.getUsedComponents();
            // Every used component is logged at error level with its index. A null slot prints as
            // nothing after the colon.
            for(var index = 0; index < components.GetCount(); index++)
            {
                UnityEngine.Debug.LogError(index.ToString() + " : " + components.get(index)?.ToString());
            }

            // The component is fetched by its static index. ProvideWorkerView later reads the
            // bases through this field.
            this.myComponent = this.myEntity.getComponent<global::Components.WorkerBaseComponent>(global::Components.WorkerBaseComponent.index);
            this.addDestroyHandler(OnDestroy, null);

            var slider = SliderControlClass.build("slider", 2.5f, 2.2f, false, new Vector3(2.14f, 3f, 0f));
            this.myWorkers = slider.getContentContainer();

            this.myWorkers.setGridItemType(typeof(WorkerButtonItem));
            // One column with zero spacing, so each worker gets its own row.
            this.myWorkers.setParameters(1, 0, 0, 0, default);

            // The slot count is the sum of workers over all bases. For example, bases with 3 and 2
            // workers give 5 rows.
            var bases = this.myComponent.GetBases();
            var totalWorkers = 0;
            for(int i=0; i<bases.GetCount(); i++)
            {
                totalWorkers += bases.get(i).Workers.GetCount();
            }

            this.myWorkers.setup((uint)totalWorkers, this.ProvideWorkerView);

            this.addContainerItem(slider);

            this.layout();

            void OnDestroy()
            {

            }
        }

        private void SetItemText(global::ni.game.based.text.TextObjectTMP h, WorkerButtonItem i, string j)
        {
            h.setTextAsIs(j);
            i.layoutPreservingPosition();
        }

        /// <summary>
        /// Walks every base except the last, adding up worker counts. The first base whose running
        /// total exceeds h owns the row, and the label is that base's role plus h minus the workers
        /// in earlier bases. Example with counts 3 and 2 and h = 4: after base 0 the total is 3,
        /// which is not above 4, so the last base labels the row with 4 - 3 = 1.
        /// </summary>
        private void ProvideWorkerView(int h, IWindowControl i)
        {
            var j = (WorkerButtonItem)i;
            var k = j.findChildByNameAndTypeDeep<ni.game.based.text.TextObjectTMP>("txt");

            var bases = this.myComponent.GetBases();
            var totalWorkers = 0;
            var nextBaseWorkers = 0;
            for(int l=0; l<bases.GetCount() - 1; l++)
            {
                var b = bases.get(l);
                totalWorkers += b.Workers.GetCount();
                if(h < totalWorkers)
                {
                    this.SetItemText(k, j, b.WorkerRole.String + " " + (h - nextBaseWorkers).ToString());
                    return;
                }
                nextBaseWorkers += b.Workers.GetCount();
            }
            {
                var b = bases.get(bases.GetCount() - 1);
                this.SetItemText(k, j, b.WorkerRole.String + " " + (h - nextBaseWorkers).ToString());
            }
        }

        /// <summary>
        /// A button row whose text child is named "txt", the name ProvideWorkerView looks up to set
        /// the label.
        /// </summary>
        private class WorkerButtonItem : ButtonItem
        {
            private ButtonControl myButtonControl;

            public ButtonControl GetButtonControl()
            {
                return this.myButtonControl;
            }

            public override void onObjectCreated()
            {
                // The button and its text child are built and laid out first, and the base
                // onObjectCreated is called last. Pressing the button does nothing.
                ButtonItemClass.construct(this, ni.game.based.BaseObject.strButtonFont, "", 2.5f, 0.28f, OnPressed, out this.myButtonControl);
                this.myButtonControl.setWindowWidth(2.4f);

                this.myButtonControl.layout();

                ni.game.based.text.TextObjectTMP textObjectTMP3 = TextObjectTMPClass.build("txt", "Shape", ni.game.based.BaseObject.strNormalFont, "Left", 1f);
                textObjectTMP3.setFontSize(1.2f);
                // The text starts as "Shape" and is replaced per row by ProvideWorkerView. It is
                // centred on the item by the layout added next.
                this.addChild(textObjectTMP3, new Vector3(0f, 0f, -0.001f), false);

                this.addLayout(new ni.ui.alignment.CenterLayout(textObjectTMP3, this, ni.ui.alignment.Anchor.CENTER, 0.1f, 0f));

                this.layout();

                base.onObjectCreated();

                void OnPressed(ni.ui.controls.ButtonBaseControl h)
                {

                }
            }
        }
    }
}
