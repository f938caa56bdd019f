/*
 * Edits per-object-type transform defaults held in the EntityTransform registry and applies each
 * change to every entity of that type in the current level. BindToObjectType loads the type's
 * registry entry into the scale and angle spin controls and wires delegates that capture that
 * entry. Each delegate first rescales or rotates the matching entities relative to the old
 * registry value, then stores the new one. applyToEntities is the shared walk over all layers of
 * the level object. apply saves the registry, and GetPanelHeight strips the registry factors from
 * entities, resets the entry and saves.
 */
using UnityEngine;
using ni.ui;
using ni.game.based;
using ni.game.based.ui;
using ni.game.based.text;
using ni.ui.controls;
using ni.utils.str;
using ni.camera;
using ni.animation;

using App.Coloring;
using Animation2;
using Spots;
using Collections;
using Components;

namespace App.Editor.Transform
{
    public class GlobalTransformPanel : FoldableComponent
    {
        private static readonly Str strEditorTransformGlobalPropertiesPath = Str.create("Data/Windows/EditorTransformGlobalProperties");
        private NISpinControl myScaleXControl;
        private NISpinControl myScaleYControl;
        private NISpinControl myAngleControl;
        /// <summary>
        /// Object type whose registry entry the controls edit; read by the delegates and by the
        /// reset methods.
        /// </summary>
        private Str myCurrentObjectType;

        public override void onObjectCreated()
        {
            myComponentPanelName = "TransformPanelGlobals";
            myPanel = GameContext.windowManager.createAsControl<UIWindowBaseObject>(myComponentPanelName);
            myPanel.loadFromFile(strEditorTransformGlobalPropertiesPath);
            addChild(myPanel, default(Vector3), false);
            base.onObjectCreated();
            myScaleXControl = findChildByNameAndTypeDeep<NISpinControl>("ScaleXSpin");
            myScaleYControl = findChildByNameAndTypeDeep<NISpinControl>("ScaleYSpin");

            myAngleControl = findChildByNameAndTypeDeep<NISpinControl>("AngleSpin");
        }

        public void BindToObjectType(Str objectType, EntityTransform DC)
        {
            // While ApplyFoldState returns true, nothing is bound and the previous type and
            // delegates stay in place.
            if (ApplyFoldState())
            {
                return;
            }
            myCurrentObjectType = objectType;
            var regItem = EntityTransform.GetRegistryEntry(myCurrentObjectType);
            myScaleXControl.setValue(regItem.ScaleX, false);
            myScaleXControl.setOnValueChangeDelegate(delegate (float value) { scaleXChange(regItem, value); });
            myScaleYControl.setValue(regItem.ScaleY, false);
            myScaleYControl.setOnValueChangeDelegate(delegate (float value) { scaleYChange(regItem, value); });
            myAngleControl.setValue(regItem.XYAngle, true);
            myAngleControl.setOnValueUpdateDelegate(delegate (float value) { return updateAngle(regItem, value); });
        }

        public delegate void TransformDataDelegate(EntityTransform transform);

        /// <summary>
        /// Passes to the delegate the transform of every entity, in every layer from index 0 to
        /// LayersNumber minus 1 and from the last list index down, whose blackboard game object
        /// type equals objectType. A null delegate, or a level object that is not an EELevelObject,
        /// changes nothing.
        /// </summary>
        public void applyToEntities(Str objectType, TransformDataDelegate transformDataDelegate)
        {
            var lo = LevelObject.getLevelObject() as EELevelObject;
            if (lo != null)
            {
                for (int i = 0; i < App.ConfigConstants.LayersNumber(); i++)
                {
                    LayerEntityList<Core.Entity> entityCollection = lo.getEntities(i);
                    for (int j = entityCollection.GetCount() - 1; j >= 0; j--)
                    {
                        var entity = entityCollection.GetItem(j);
                        var dsc = entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
                        if (objectType == dsc.GetGameObjectType())
                        {
                            var transform = entity.getComponent<EntityTransform>(EntityTransform.index);
                            transformDataDelegate?.Invoke(transform);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Multiplies each entity's scale by new over old registry scale, so per-entity differences
        /// survive: moving the registry from 2 to 3 turns an entity scale of 4 into 6. The registry
        /// is updated only after the loop because the delegate reads the old value.
        /// </summary>
        private void scaleXChange(TransformData regItem, float value)
        {
            applyToEntities(myCurrentObjectType, delegate (EntityTransform transform)
            {
                transform.SetScaleX(value * transform.GetScaleX() / regItem.ScaleX);
            });
            regItem.ScaleX = value;
        }

        private void scaleYChange(TransformData regItem, float value)
        {
            applyToEntities(myCurrentObjectType, delegate (EntityTransform transform)
            {
                transform.SetScaleY(value * transform.GetScaleY() / regItem.ScaleY);
            });
            regItem.ScaleY = value;
        }

        /// <summary>
        /// Normalizes the new angle, rotates every matching entity by its difference from the
        /// stored registry angle, then stores the new angle and pushes the normalized value back
        /// into the control. For example, a registry angle of 10 and an input of 30 add 20 to each
        /// entity.
        /// </summary>
        private float updateAngle(TransformData regItem, float angleInDegrees)
        {
            angleInDegrees = EntityTransform.NormalizeAngle(angleInDegrees);
            float deltaAngleInRadians = angleInDegrees - regItem.XYAngle;
            applyToEntities(myCurrentObjectType, delegate (EntityTransform transform)
            {
                transform.SetXYAngle(transform.GetXYAngle() + deltaAngleInRadians);
            });
            regItem.XYAngle = angleInDegrees;
            myAngleControl.setValue(angleInDegrees, false);
            return angleInDegrees;
        }

        /// <summary>
        /// Persists the registry edits made through this panel.
        /// </summary>
        public override void apply()
        {
            EntityTransform.SaveTransformRegistry();
        }

        /// <summary>
        /// Strips the registry factors from every entity of the current type and resets that type's
        /// registry entry to defaults, without saving.
        /// </summary>
        public void GetPanelWidth()
        {
            flipScaleX();
            EntityTransform.GetRegistryEntry(myCurrentObjectType).ResetToDefaults();
        }

        /// <summary>
        /// Performs the same strip and reset, then saves the registry.
        /// </summary>
        public void GetPanelHeight()
        {
            GetPanelWidth();
            EntityTransform.SaveTransformRegistry();
        }

        /// <summary>
        /// Divides out the registry scales and subtracts the registry angle from each matching
        /// entity, leaving only the per-entity part: a scale of 6 with a registry scale of 3
        /// becomes 2.
        /// </summary>
        private void flipScaleX()
        {
            var regItem = EntityTransform.GetRegistryEntry(myCurrentObjectType);
            applyToEntities(myCurrentObjectType, delegate (EntityTransform transform)
            {
                transform.SetScaleX(transform.GetScaleX() / regItem.ScaleX);
            });
            applyToEntities(myCurrentObjectType, delegate (EntityTransform transform)
            {
                transform.SetScaleY(transform.GetScaleY() / regItem.ScaleY);
            });
            applyToEntities(myCurrentObjectType, delegate (EntityTransform transform)
            {
                transform.SetXYAngle(transform.GetXYAngle() - regItem.XYAngle);
            });
        }
    }
}
