/*
 * Keeps a visible flag and a frozen flag per layer, plus the current layer index, in static state,
 * and applies the flags to the level object's entities. Setting a layer's flag walks that layer's
 * entities and calls SetEntityFrozen or SetEntityVisible, which add or remove colliders and
 * activate or deactivate objects. The layer setters do nothing unless the level object is an
 * EELevelObject. LoadLayerStates reads the flags per level from the editor config, while
 * ResetLayerStates sets only the flags and leaves entities untouched.
 */
using ni.game.based;

namespace App
{
    public static class LayerManager
    {
        /// <summary>
        /// Indexed by layer number. Both lists are built with the argument 8 and are written by set
        /// for layers 0 to LayersNumber() - 1.
        /// </summary>
        private static readonly global::Collections.ItemList<bool> _layersVisibilityArray = new global::Collections.ItemList<bool>(8);

        private static readonly global::Collections.ItemList<bool> _layersFreezingArray = new global::Collections.ItemList<bool>(8);

        /// <summary>
        /// Layer index read by the IsCurrentLayer queries; it is not range-checked when set.
        /// </summary>
        private static int _currentLayer = 0;

        public static int GetCurrentLayer()
        {
            return _currentLayer;
        }

        /// <summary>
        /// The main window's panels are refreshed only when refreshCurrentLayerWindow is true and
        /// the layers window is the one currently shown.
        /// </summary>
        public static void SetCurrentLayer(int i, bool refreshCurrentLayerWindow = true)
        {
            _currentLayer = i;
            if (refreshCurrentLayerWindow && global::Core.LevelEditorController.levelEditorMainWindow.GetCurrentAdditionalWindowType() == ni.leveleditor.AdditionalWindowType.LAYERS)
            {
                global::Core.LevelEditorController.levelEditorMainWindow.RefreshAllPanels();
            }
        }

        /// <summary>
        /// Only the flags change; entities keep their colliders and active state until the setters
        /// below run.
        /// </summary>
        public static void ResetLayerStates()
        {
            for (int i = 0; i < global::App.ConfigConstants.LayersNumber(); i++)
            {
                _layersVisibilityArray.set(i, item: true);
                _layersFreezingArray.set(i, item: false);
            }
        }

        /// <summary>
        /// An out-of-range index is rethrown as GameDataException with the index in its message.
        /// </summary>
        public static bool IsLayerFrozen(int i)
        {
            try
            {
                return _layersFreezingArray.get(i);
            }
            catch (System.IndexOutOfRangeException)
            {
                throw new global::Animation2.GameDataException("trying to request layer index = " + i);
            }
        }

        public static bool IsCurrentLayerFrozen()
        {
            return IsLayerFrozen(_currentLayer);
        }

        /// <summary>
        /// Selectable means the layer is not frozen and is visible; a frozen layer returns false
        /// without checking visibility.
        /// </summary>
        public static bool IsCurrentLayerSelectable()
        {
            if (!IsLayerFrozen(_currentLayer))
            {
                return IsLayerVisible(_currentLayer);
            }

            return false;
        }

        public static void MoveEntitiesToLayer(int i)
        {
            // The selected list is sorted in place with myDecorComparator, so entities are moved
            // in that order. Each entity then takes the target layer's frozen and visible states.
            System.Collections.Generic.List<global::Core.Entity> list = SelectionManager.GetSelectedList();
            global::Collections.QuickSorter.Sort(list, 0, list.Count, global::Components.EntityTransform.myDecorComparator);
            EELevelObject eELevelObject = (EELevelObject)LevelObject.getLevelObject();
            for (int j = 0; j < list.Count; j++)
            {
                eELevelObject.changeEntityLayer(i, list[j]);
                SetEntityFrozen(list[j], IsLayerFrozen(i));
                SetEntityVisible(list[j], IsLayerVisible(i));
            }

            // Panels refresh only when exactly one entity was moved.
            if (list.Count == 1)
            {
                global::Core.LevelEditorController.levelEditorMainWindow.RefreshAllPanels();
            }
        }

        public static void LoadLayerStates()
        {
            // Config keys combine the level number, the flag and the layer, so level 3, layer 2
            // reads "Level3_FreezeLayer2" and "Level3_HideLayer2". A missing freeze key defaults
            // to true, so layers load frozen; a missing hide key defaults to false, so layers load
            // visible.
            string levelNum = LevelObject.getLevelObject().getLevelNum().ToString();
            for (int i = 0; i < global::App.ConfigConstants.LayersNumber(); i++)
            {
                bool frozen = global::Animation2.LevelEditorConfig.GetBool("Level" + levelNum + "_FreezeLayer" + i, true);
                SetLayerFrozen(i, frozen);
            }

            for (int j = 0; j < global::App.ConfigConstants.LayersNumber(); j++)
            {
                bool hidden = global::Animation2.LevelEditorConfig.GetBool("Level" + levelNum + "_HideLayer" + j, false);
                SetLayerVisible(j, !hidden);
            }
        }

        public static void SetLayerFrozen(int i, bool freeze)
        {
            EELevelObject eELevelObject = LevelObject.getLevelObject() as EELevelObject;
            // Returns before the flag is recorded when the level object is not an EELevelObject.
            if (eELevelObject == null)
            {
                return;
            }

            _layersFreezingArray.set(i, freeze);
            global::Collections.LayerEntityList<global::Core.Entity> entities = eELevelObject.getEntities(i);
            // Walks the layer's entities from last to first and applies the new state to each.
            for (int num = entities.GetCount() - 1; num >= 0; num--)
            {
                SetEntityFrozen(entities.GetItem(num), freeze);
            }
        }

        /// <summary>
        /// Freezing removes the colliders from the entity's base object and from its spot.
        /// Unfreezing adds them back and also calls setCalcVars on the base object. An entity with
        /// both components gets both updates, and one with neither is left unchanged.
        /// </summary>
        public static void SetEntityFrozen(global::Core.Entity dataEE, bool freeze)
        {
            global::Components.EntityTransform transform = dataEE.getComponent<global::Components.EntityTransform>(global::Components.EntityTransform.index);
            if (transform != null)
            {
                BaseObject baseObject = transform.GetBaseObject();
                if (freeze)
                {
                    baseObject.removeCollider();
                }
                else
                {
                    baseObject.addCollider();
                    baseObject.setCalcVars();
                }
            }

            global::Components.SpotTypeComponent spotType = dataEE.getComponent<global::Components.SpotTypeComponent>(global::Components.SpotTypeComponent.index);
            if (spotType != null)
            {
                Spot mySpot = spotType.mySpot;
                if (freeze)
                {
                    mySpot.removeCollider();
                }
                else
                {
                    mySpot.addCollider();
                }
            }
        }

        public static bool IsLayerVisible(int i)
        {
            return _layersVisibilityArray.get(i);
        }

        public static bool IsCurrentLayerVisible()
        {
            return IsLayerVisible(_currentLayer);
        }

        public static void SetLayerVisible(int i, bool visible)
        {
            EELevelObject eELevelObject = LevelObject.getLevelObject() as EELevelObject;
            if (eELevelObject == null)
            {
                return;
            }

            _layersVisibilityArray.set(i, visible);
            global::Collections.LayerEntityList<global::Core.Entity> entities = eELevelObject.getEntities(i);
            for (int num = entities.GetCount() - 1; num >= 0; num--)
            {
                SetEntityVisible(entities.GetItem(num), visible);
            }
        }

        /// <summary>
        /// A spot entity returns after its spot is updated, so its base object is not touched. The
        /// spot is shown only when visible is true and the GlobalShowSpotsCheckbox config is true,
        /// which it is by default. Any other entity has its transform's base object activated or
        /// deactivated.
        /// </summary>
        public static void SetEntityVisible(global::Core.Entity dataEE, bool visible)
        {
            global::Components.SpotTypeComponent spotType = dataEE.getComponent<global::Components.SpotTypeComponent>(global::Components.SpotTypeComponent.index);
            if (spotType != null)
            {
                spotType.mySpot.setActive(visible && global::Animation2.LevelEditorConfig.GetBool("GlobalShowSpotsCheckbox", true));
                return;
            }

            global::Components.EntityTransform transform = dataEE.getComponent<global::Components.EntityTransform>(global::Components.EntityTransform.index);
            if (transform != null)
            {
                transform.GetBaseObject().setActive(visible);
            }
        }

        /// <summary>
        /// This loop shows every entity on every layer, and does nothing unless the level object
        /// is an EELevelObject.
        /// </summary>
        public static void ShowAllLayers()
        {
            EELevelObject eELevelObject = LevelObject.getLevelObject() as EELevelObject;
            if (eELevelObject == null)
            {
                return;
            }

            for (int i = 0; i < global::App.ConfigConstants.LayersNumber(); i++)
            {
                // The flag is updated as well, so IsLayerVisible reports true for every layer
                // afterwards.
                _layersVisibilityArray.set(i, true);
                global::Collections.LayerEntityList<global::Core.Entity> entities = eELevelObject.getEntities(i);
                for (int num = entities.GetCount() - 1; num >= 0; num--)
                {
                    SetEntityVisible(entities.GetItem(num), true);
                }
            }
        }
    }
}
