/*
 * Builds a vertical panel that describes one entity's mesh animator. It shows a tinted background,
 * an empty title row, rows with the animator's getName and name, and rows with the entity's
 * version and index. A checkbox stores a break flag and passes it to the virtual OnBreakChanged.
 * ReleaseBreakLock reads that flag and asks TimeManager to pause only while the flag is set.
 */
using App;
using Components;
using Core;
using ni.ui;
using ni.ui.controls;
using ni.ui.alignment;
using ni.game.based.text;
using ni.utils.str;
using UnityEngine;
using ni.animation;
using Entity = Core.Entity;

namespace AnimatorPartsEditor
{
    #pragma warning disable 0109
    public class PolygonInfoPanel : VerticalLayoutPanel
    {
        protected Entity myEntity;

        protected TextObjectTMP myTitle;
        private const float itemWidth = 2.2f;
        private const float itemHeight = 0.2f;

        private bool myIsBreaking = false;

        public void SetEntity(Entity entity)
        {
            myEntity = entity;
        }

        /// <summary>
        /// SetEntity must be called before creation, since the rows read myEntity here. The entity
        /// also needs a MeshAnimatorComponent and must be an Core.Entity or the cast throws.
        /// </summary>
        public override void onObjectCreated()
        {
            // The row offsets are set before base.onObjectCreated so they are already in place
            // when the base creation runs.
            myFirstOffsetY = -0.05f;
            myOffsetY = -0.05f;
            base.onObjectCreated();
            enableDD(true);
            // fon
            ni.animation.mesh.MeshAnimator vf = AnimatorRegistry.createFromJson<ni.animation.mesh.MeshAnimator>(Str.create("rbg3"));
            vf.RGBT = new Vector4(0.5f, 0.5f,  0.5f,0.5f);
            vf.updateShader();
            vf.setSequence(0,ni.animation.mesh.SequenceSwitchType.Normal);
            addBack(vf);
            
            // The title row is left blank here and kept in the protected myTitle, so derived
            // panels can set its text.
            AddTextRow(strTitleFont, "", out myTitle);

            ni.animation.mesh.MeshAnimator animator = myEntity.getExistingFeature<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            
            AddTextRow(strTitleFont, "ma= " + animator.getName(), out _);
            AddTextRow(strTitleFont, "name= " + animator.name, out _);
            AddTextRow(strTitleFont, "ver= " + myEntity.GetVersion().ToString(), out _);
            AddTextRow(strTitleFont, "e= " + myEntity.getEntityIndex().ToString(), out _);
            // Starts unchecked, matching the false default of myIsBreaking; this row uses
            // itemHeight 0.2, while text rows and buttons use 0.28.
            addCheckboxItem(strNormalFont, "Break by change", itemWidth, itemHeight, false,
                            onBreakCheckboxPressed);
        }

        public void ReleaseBreakLock()
        {
            if (myIsBreaking)
            {
                TimeManager.SetPauseByCheatManager(true);
            }
        }

        /// <summary>
        /// Empty hook, called after every checkbox press with the new state; derived panels can
        /// override it.
        /// </summary>
        protected virtual void OnBreakChanged(bool check)
        {
           
        }

        public ButtonControl AddButton(Str bk, string str, ButtonBaseControl.onButtonPressed listener)
        {
            return addButtonItem(bk, str, itemWidth, 0.28f, listener);
        }

        /// <summary>
        /// Adds a text row 2.2 wide and 0.28 high with font size 1.2, returns its container and
        /// hands back the text object through textructure.
        /// </summary>
        public NIContainer AddTextRow(Str back, string str, out TextObjectTMP textructure)
        {
            TextItem textItem = addTextItem(back, str, itemWidth, 0.28f, out textructure);
            textructure.setFontSize(1.2f);
            return textItem;
        }

        private void onBreakCheckboxPressed(ButtonBaseControl button)
        {
            CheckboxControl checkBox = (CheckboxControl) button;
            myIsBreaking = checkBox.isChecked();
            OnBreakChanged(myIsBreaking);
        }
    }
#pragma warning restore 0109
} // namespace AnimatorPartsEditor
