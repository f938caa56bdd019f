/*
 * Static editor selection state. mySelectedObjects holds the ordered selection;
 * myBlockedSelectionObjects holds entities that CanSelect rejects until they are unblocked or
 * ClearSelection runs. Select and Deselect toggle an entity's selector and helpers by
 * LevelEditorConfig flags. They fire SelectionChangedEvent only when the list changed, notify
 * allows it and WindowManager.SuppressEvents is off. Groups live in EntityGroups.myGroups under a
 * long id, mirrored by a GroupsComponent on each member. ScheduleNearestSpotJob queues a job that
 * shows the nearest spot for one selected entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Processing;
using AnimatorPartsEditor;
using Collections;
using Components;
using Events;
using Spots;
using UnityEngine;
using Core;
using ni.events;
using ni.game.based;
using ni.game.logic;
using ni.ui;
using ni.ui.controls;
using ni.utils;

namespace App
{

  public static class SelectionManager
  {
    private static readonly List<Core.Entity> mySelectedObjects = new List<Core.Entity>();
    /// <summary>
    /// Entities that CanSelect rejects; cleared together with the selection.
    /// </summary>
    private static readonly PooledList<Core.Entity> myBlockedSelectionObjects = new PooledList<Core.Entity>(4, false, "");

    /// <summary>
    /// Removes outlines and empties the selection without calling Deselect. It fires one event only
    /// if something was selected, and it also drops every selection block.
    /// </summary>
    public static void ClearSelection()
    {
      var count = mySelectedObjects.Count;
      
      for (var i = 0; i < count; i++)
      {
        SetHoverOutline(mySelectedObjects[i], false);
      }

      mySelectedObjects.Clear();

      if (0 < count && !WindowManager.SuppressEvents)
        GameContext.eventRouter.fireEvent(new SelectionChangedEvent(false));

      myBlockedSelectionObjects.clear();
    }

    public static void SetBlockedState(Core.Entity entity, bool selectable)
    {
      if (!selectable)
      {
        myBlockedSelectionObjects.add(entity);
      }
      else
      {
        myBlockedSelectionObjects.Remove(entity);
      }
    }
    
    public static int GetSelectedCount()
    {
      return mySelectedObjects.Count;
    }

    public static bool IsSelected(Core.Entity entity)
    {
      return mySelectedObjects.Contains(entity);
    }

    /// <summary>
    /// Returns a copy, so callers can deselect while looping over it, as DeselectAll does.
    /// </summary>
    public static List<Core.Entity> GetSelectedList()
    {
      return new List<Core.Entity>(mySelectedObjects);
    }

    /// <summary>
    /// Returns a fresh PooledList copy; GroupSelected stores it directly as the group's member
    /// list.
    /// </summary>
    public static PooledList<Core.Entity> GetSelectedGroup()
    {
      var group = new PooledList<Core.Entity>(4, false, "");
      group.addAll(mySelectedObjects);
      return group;
    }

    public static Core.Entity GetFirstSelected()
    {
      if (mySelectedObjects.Count == 0)
      {
        return null;
      }

      return mySelectedObjects[0];
    }

    /// <summary>
    /// Null unless exactly one entity is selected, whereas GetFirstSelected only needs one or more.
    /// </summary>
    public static Core.Entity GetSingleSelected()
    {
      if (mySelectedObjects.Count != 1)
      {
        return null;
      }

      return mySelectedObjects[0];
    }

    /// <summary>
    /// Throws GameLoadException for a dead entity or one without an EntityTransform. Spots are
    /// rejected while GlobalShowSpotsCheckbox is off. Other entities need a visible, unfrozen layer
    /// and no selection block.
    /// </summary>
    public static bool CanSelect(Core.Entity entity)
    {
      if (!entity.isAlive())
        throw new Animation2.GameLoadException("Entity not alive: " + entity.getId());
      
      if (entity.getComponent<SpotTypeComponent>(SpotTypeComponent.index) != null && !Animation2.LevelEditorConfig.GetBool("GlobalShowSpotsCheckbox", true))
        return false;

      var entityTransform = entity.getComponent<EntityTransform>(EntityTransform.index);
      if (entityTransform == null)
        throw new Animation2.GameLoadException("TDC == NULL for entity: " + entity.getId());

      return !LayerManager.IsLayerFrozen(entityTransform.GetLayer()) && LayerManager.IsLayerVisible(entityTransform.GetLayer()) && !myBlockedSelectionObjects.Contains(entity);
    }

    /// <summary>
    /// AllShowHoverHotzone forces the outline on. For a non-spot entity with an animator, the
    /// hotzone part is used: no hotzone means nothing changes, and a MeshPolygon hotzone is shown
    /// or hidden directly. Any other hotzone gets the outline on its own entity's base object. In
    /// all remaining cases the entity's own base object is outlined, and the color defaults to
    /// transparent black.
    /// </summary>
    public static void SetHoverOutline(Core.Entity entity, bool visible, Color color = default)
    {
      visible = Animation2.LevelEditorConfig.GetBool("AllShowHoverHotzone", false) || visible;

      var entityTransform = entity.getComponent<EntityTransform>(EntityTransform.index);
      
      if (entity.getComponent<SpotTypeComponent>(SpotTypeComponent.index) == null)
      {
        var animatorComponent = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
        if (animatorComponent != null)
        {
          var hotzone = animatorComponent.GetMeshAnimator().getPartByType(PartTypeEnum.hotzone, false);
          if (hotzone == null)
          {
            return;
          }

          if (hotzone is MeshPolygon)
          {
            ((MeshPolygon) hotzone).rendererHolder.Enabled = visible;
            EntityUtils.setVisibility(hotzone, visible);
            return;
          }

          entityTransform = hotzone.getEntity().getComponent<EntityTransform>(EntityTransform.index);
        }
      }

      entityTransform.GetBaseObject().isOutline = visible;
      entityTransform.GetBaseObject().outlineColor = color;
      entityTransform.GetBaseObject().updateShader();
    }

    /// <summary>
    /// force skips CanSelect. An entity that is already selected is not added again, but its
    /// helpers are refreshed. Returns true only for a new addition, which is also the only case
    /// that can fire an event.
    /// </summary>
    private static bool Select(Core.Entity entity, IDotSpotController controller, bool force = false, bool notify = true)
    {
      var added = false;

      if (force || CanSelect(entity))
      {
        if (!mySelectedObjects.Contains(entity))
        {
          mySelectedObjects.Add(entity);
          added = true;
        }

        EntityHelpers.SetSelectorVisible(entity, true, controller);

        EntityHelpers.SetHotzoneVisible(entity, Animation2.LevelEditorConfig.GetBool("SelectedShowHoverHotzone", false));
        EntityHelpers.SetBlockerBoundsVisibility(entity, Animation2.LevelEditorConfig.GetBool("SelectedShowBoundsCheckbox", false));
        EntityHelpers.SetBoundsVisibility(entity, Animation2.LevelEditorConfig.GetBool("SelectedShowBlockerBoundsCheckbox", false));
        if (Animation2.LevelEditorConfig.GetBool("ShowProductionArea", false))
        {
          LevelEditorContextMenu.SetEntityProductionArea(entity, true);
        }

        if (Animation2.LevelEditorConfig.GetBool("ShowMarkForNotDecor", false))
        {
          LevelEditorController.SetNotDecorMarkVisible(entity, true);
        }
      }

      if (added && notify && !WindowManager.SuppressEvents)
        GameContext.eventRouter.fireEvent(new SelectionChangedEvent(true));

      return added;
    }

    /// <summary>
    /// When the entity has a group, every member of the group whose id groups.PopGroup() returns is
    /// selected instead, last to first. notify is off on both paths, so no event fires.
    /// </summary>
    public static void SelectWithGroup(Core.Entity entity, IDotSpotController controller, bool force = false)
    {
      var groups = entity.getComponent<GroupsComponent>(GroupsComponent.index);

      if (groups != null && 0 < groups.GetGroupCount())
      {
        var group = Animation2.EntityGroups.myGroups.get(groups.PopGroup());

        for (var i = group.GetCount() - 1; 0 <= i; i--)
        {
          Select(group.GetItem(i), controller, force, false);
        }
      }
      else
        Select(entity, controller, force, false);
    }

    /// <summary>
    /// Selects each entity last to first through SelectWithGroup, so group members come along and
    /// no event fires.
    /// </summary>
    public static void SelectCollection(LayerEntityList<Core.Entity> entities, IDotSpotController controller, bool force = false)
    {
      for (var i = entities.GetCount() - 1; i >= 0; i--)
      {
        SelectWithGroup(entities.GetItem(i), controller, force);
      }
    }

    /// <summary>
    /// Hides the helpers even for an entity that was not selected. With notify on, it also clears
    /// SuppressColliders and fires an event if the entity was removed.
    /// </summary>
    public static bool Deselect(Core.Entity entity, IDotSpotController controller, bool notify = true)
    {
      EntityHelpers.SetSelectorVisible(entity, false, controller);

      EntityHelpers.SetHotzoneVisible(entity, false);
      EntityHelpers.SetBoundsVisibility(entity, false);
      EntityHelpers.SetBlockerBoundsVisibility(entity, false);
      var removed = mySelectedObjects.Remove(entity);

      if (notify)
        GameContext.windowManager.SuppressColliders = false;

      if (removed && notify && !WindowManager.SuppressEvents)
        GameContext.eventRouter.fireEvent(new SelectionChangedEvent(false));

      return removed;
    }

    /// <summary>
    /// Deselects a copy of the selection back to front with notify off, then fires at most one
    /// event for the whole batch.
    /// </summary>
    public static bool DeselectAll(IDotSpotController controller, bool notify = true)
    {
      var removed = false;

      var selected = GetSelectedList();
      
      for (var i = selected.Count - 1; 0 <= i; i--)
      {
        if (Deselect(selected[i], controller, false))
          removed = true;
      }

      if (notify)
        GameContext.windowManager.SuppressColliders = false;

      if (removed && notify && !WindowManager.SuppressEvents)
        GameContext.eventRouter.fireEvent(new SelectionChangedEvent(false));

      return removed;
    }

    /// <summary>
    /// Deselects only the selected entities whose EntityTransform layer equals layer, batching the
    /// notification like DeselectAll.
    /// </summary>
    public static bool DeselectByTemplateId(int layer, IDotSpotController controller, bool notify = true)
    {
      var removed = false;

      var selected = GetSelectedList();

      for (var i = selected.Count - 1; 0 <= i; i--)
      {
        if (selected[i].getComponent<EntityTransform>(EntityTransform.index).GetLayer() == layer)
          if (Deselect(selected[i], controller, false))
            removed = true;
      }

      if (notify)
        GameContext.windowManager.SuppressColliders = false;

      if (removed && notify && !WindowManager.SuppressEvents)
        GameContext.eventRouter.fireEvent(new SelectionChangedEvent(false));

      return removed;
    }

    /// <summary>
    /// Id of the pending nearest-spot job, or 0 when none is queued.
    /// </summary>
    public static int myShowNearestSpotForSelectedEntityJob;

    /// <summary>
    /// While a job is pending, further calls return at once, so repeated requests merge. The job
    /// acts only when exactly one entity is selected and it is not a spot. It measures from the
    /// blocker dot when there is one, otherwise from the dot found with a null name, and clears the
    /// id on every path.
    /// </summary>
    public static void ScheduleNearestSpotJob()
    {
      if (0 < myShowNearestSpotForSelectedEntityJob)
        return;

      myShowNearestSpotForSelectedEntityJob = GameContext.jobProcessor.Schedule(0, () =>
      {
        if (GetSelectedCount() == 1)
        {
          var entity = GetSingleSelected();
          if (entity.getComponent<SpotTypeComponent>(SpotTypeComponent.index) != null)
          {
            myShowNearestSpotForSelectedEntityJob = 0;
            
            return;
          }
          
          if (DotsComponent.FindDot(entity, SystemStrings.str_blocker) != null)
          {
            SpotManager.showNearestSpot(DotsComponent.GetDotPosition(entity, SystemStrings.str_blocker));
          }
          else
          {
            SpotManager.showNearestSpot(DotsComponent.GetDotPosition(entity, null));
          }
        }

        myShowNearestSpotForSelectedEntityJob = 0;
      }, "ShowNearestSpotForSelectedEntityJob", false, 0, null);
    }

    /// <summary>
    /// Needs at least two selected entities. The id comes from GameContext.GetNanoseconds(). Each
    /// member gets a GroupsComponent if it lacks one and records the id, and the copied selection
    /// becomes the group's member list.
    /// </summary>
    public static void GroupSelected()
    {
      var selected = GetSelectedGroup();

      if (selected.GetCount() > 1)
      {
        var groupId = GameContext.GetNanoseconds();

        for (var i = 0; i < selected.GetCount(); i++)
        {
          var groups = selected.GetItem(i).getComponent<GroupsComponent>(GroupsComponent.index);
          if (groups == null)
          {
            groups = selected.GetItem(i).add<GroupsComponent>(GameContext.entityEngine.getComponent<GroupsComponent>());
          }

          groups.AddGroup(groupId);
        }

        Animation2.EntityGroups.myGroups.put(groupId, selected);
      }
    }

    /// <summary>
    /// Creates an empty member list for an unknown id and a GroupsComponent for the entity as
    /// needed. An entity already in the group is not added twice.
    /// </summary>
    public static void AddToGroup(long groupId, Core.Entity entity)
    {
      if (Animation2.EntityGroups.myGroups.get(groupId) == null)
      {
        Animation2.EntityGroups.myGroups.put(groupId, new PooledList<Core.Entity>(4, false, ""));
      }

      var groups = entity.getComponent<GroupsComponent>(GroupsComponent.index);
      if (groups == null)
      {
        groups = entity.add<GroupsComponent>(GameContext.entityEngine.getComponent<GroupsComponent>());
      }

      if (!Animation2.EntityGroups.myGroups.get(groupId).Contains(entity))
      {
        groups.AddGroup(groupId);
        Animation2.EntityGroups.myGroups.get(groupId).add(entity);
      }
    }

    /// <summary>
    /// The group to delete is taken from the first selected entity, and each selected entity then
    /// drops its last group. A selected entity without a GroupsComponent is skipped. The
    /// component is removed once it holds no groups.
    /// </summary>
    public static void UngroupSelected()
    {
      var selected = GetSelectedList();
      // Fewer than two selected entities leave groups untouched.
      if (selected.Count > 1)
      {
        var groups = selected[0].getComponent<GroupsComponent>(GroupsComponent.index);
        if (groups != null)
        {
          Animation2.EntityGroups.myGroups.remove(groups.PopGroup());
          for (var i = 0; i < selected.Count; i++)
          {
            groups = selected[i].getComponent<GroupsComponent>(GroupsComponent.index);
            if (groups == null)
              continue;
            groups.RemoveLastGroup();
            if (groups.GetGroupCount() == 0)
            {
              selected[i].removeComponent(typeof(GroupsComponent));
            }
          }
        }
      }
    }
  }
}
