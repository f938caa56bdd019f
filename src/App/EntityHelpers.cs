/*
 * Helpers that act on editor entities in one of two forms. Entities with a SpotTypeComponent are
 * handled through their spot; all others go through the BaseObject of their EntityTransform.
 * Collider, child spot, listener and selector helpers branch on that form. The visibility helpers
 * combine the caller's flag with global LevelEditorConfig overrides, always hide parts of decor
 * entities, and also update the not-decor marks when ShowMarkForNotDecor is set.
 */
using Components;
using Core;
using System.Collections.Generic;
using ni.game.based;
using Animation2;
using Collections;
using ni.utils;
using ni.ui;
using ni.game.spots;
using App.Processing;
using Spots;

namespace App
{
  public static class EntityHelpers
  {
    public static void SetColliderEnabled(Core.Entity entity, bool enabled)
    {
      SpotTypeComponent spotType = entity.getComponent<SpotTypeComponent>(SpotTypeComponent.index);
      // Spot entities take the spot's physics collider; other entities take their BaseObject's
      // collider.
      if (spotType != null)
      {
        UnityEngine.Collider collider = spotType.mySpot.getCollider().getPhysicCollider();
        if ((UnityEngine.Object) collider != (UnityEngine.Object) null)
        {
          collider.enabled = enabled;
        }
        else
        {
          // With no collider, disabling does nothing and enabling adds a collider. So enabling
          // always leaves the entity clickable.
          if (!enabled)
            return;
          spotType.mySpot.addCollider(null);
        }
      }
      else
      {
        EntityTransform transform = entity.getComponent<EntityTransform>(EntityTransform.index);
        // An entity with neither a spot nor a transform is left unchanged.
        if (transform == null)
          return;
        BaseObject baseObject = transform.GetBaseObject();
        if (baseObject.hasCollider())
        {
          baseObject.getCollider().Enabled = enabled;
        }
        else
        {
          if (!enabled)
            return;
          baseObject.addCollider(null);
        }
      }
    }

    public static void AddSpotChild(Core.Entity entity, Spot spot)
    {
      SpotTypeComponent spotType = entity.getComponent<SpotTypeComponent>(SpotTypeComponent.index);
      if (spotType != null)
      {
        // The spot is attached at the parent's origin.
        spotType.mySpot.addChild((BaseObject) spot, new UnityEngine.Vector3(), false);
      }
      else
      {
        EntityTransform transform = entity.getComponent<EntityTransform>(EntityTransform.index);
        if (transform == null)
          return;
        transform.GetBaseObject().addChild((BaseObject) spot, new UnityEngine.Vector3(), false);
      }
    }

    public static void BindSpotListeners(Core.Entity entity, ValueCallback<IEvent> onLeftClick, ValueCallback<IEvent> onRightClick, ActionHandler onDragStart, DragDelegate onDrag, ActionHandler onDragEnd, ValueCallback<IEvent> onHoverEnter, ValueCallback<IEvent> onHoverLeave)
    {
      SpotTypeComponent spotType = entity.getComponent<SpotTypeComponent>(SpotTypeComponent.index);
      if (spotType != null)
      {
        // Clicks use setBubbleListener and hovers use addBubbleListener, so hover handlers are
        // added to any existing ones.
        spotType.mySpot.setBubbleListener(EventDispatcher._leftClickEvent, onLeftClick);
        spotType.mySpot.setBubbleListener(EventDispatcher._rightClickEvent, onRightClick);
        spotType.mySpot.setDDListeners(onDragStart, onDrag, onDragEnd);
        spotType.mySpot.addBubbleListener(EventDispatcher._hoverEnterEvent, onHoverEnter);
        spotType.mySpot.addBubbleListener(EventDispatcher._hoverLeaveEvent, onHoverLeave);
        // Drag and drop starts working only after the drag listeners are set.
        spotType.mySpot.enableDD(true);
      }
      else
      {
        EntityTransform transform = entity.getComponent<EntityTransform>(EntityTransform.index);
        if (transform == null)
          return;
        BaseObject baseObject = transform.GetBaseObject();
        // The clicks, drags and hovers below reach the object through its collider.
        baseObject.addCollider();
        baseObject.setBubbleListener(EventDispatcher._leftClickEvent, onLeftClick);
        baseObject.setBubbleListener(EventDispatcher._rightClickEvent, onRightClick);
        baseObject.setDDListeners(onDragStart, onDrag, onDragEnd);
        baseObject.enableDD(true);
        baseObject.addBubbleListener(EventDispatcher._hoverEnterEvent, onHoverEnter);
        baseObject.addBubbleListener(EventDispatcher._hoverLeaveEvent, onHoverLeave);
      }
    }

    public static void RebuildChildSpots(Core.Entity entity, IDotSpotController controller)
    {
      DotsComponent dots = entity.getComponent<DotsComponent>(DotsComponent.index);
      if (dots == null)
        return;
      ItemList<Spot> spots = controller.GetSpots();
      // Destroys every existing spot from the end of the list, then clears it, so no spot stays
      // attached when the dots are rebuilt.
      for (int index = spots.GetCount() - 1; index >= 0; --index)
        spots.removeAt(index).destroy();
      spots.clear();
      if (controller != null)
        controller.Refresh();
      EntityList<Dot> dotList = dots.GetDots();
      // Attaches one spot per dot, in the order the dots are stored.
      for (int index = 0; index < dotList.GetCount(); ++index)
        controller.AttachDotToEntity(entity, dotList.get(index));
    }

    public static void SetChildSpotsVisible(Core.Entity entity, bool visible, IDotSpotController controller)
    {
      DotsComponent dots = entity.getComponent<DotsComponent>(DotsComponent.index);
      // Entities without dots are left alone.
      if (dots == null)
        return;
      EntityList<Dot> dotList = dots.GetDots();
      int index1;
      if (visible)
      {
        // Showing attaches a spot for every dot without clearing the list first.
        for (index1 = 0; index1 < dotList.GetCount(); ++index1)
          controller.AttachDotToEntity(entity, dotList.get(index1));
      }
      else
      {
        // Hiding destroys every spot the controller holds.
        ItemList<Spot> spots = controller.GetSpots();
        for (int index2 = spots.GetCount() - 1; index2 >= 0; --index2)
          spots.removeAt(index2).destroy();
        spots.clear();
        if (controller != null)
          controller.Refresh();
      }
    }

    public static void SetHotzoneVisible(Core.Entity entity, bool visible)
    {
      // The AllShowHoverHotzone setting forces the hotzone on whatever the caller passes.
      visible = visible || LevelEditorConfig.GetBool("AllShowHoverHotzone", false);
      EntityUtils.setPartVisibility(entity, visible, PartTypeEnum.hotzone);
    }

    public static void ApplyBoundsVisibility(Core.Entity entity, bool visible)
    {
      // Blocker bounds are updated first, then bounds, and each call also updates the not-decor
      // mark.
      EntityHelpers.SetBlockerBoundsVisibility(entity, visible);
      EntityHelpers.SetBoundsVisibility(entity, visible);
    }

    public static void SetBlockerBoundsVisibility(Core.Entity entity, bool visible)
    {
      if (entity.getComponent<EntityTransform>(EntityTransform.index).IsDecor())
      {
        // Decor entities never show blocker bounds, and their not-decor mark is hidden.
        EntityUtils.setPartVisibility(entity, false, PartTypeEnum.blockerBounds);
        if (!LevelEditorConfig.GetBool("ShowMarkForNotDecor", false))
          return;
        LevelEditorController.SetNotDecorMarkVisible(entity, false);
      }
      else
      {
        // For non-decor entities the global setting overrides a false flag: visible false with
        // AllShowBlockerBoundsCheckbox true still shows the blocker bounds.
        EntityUtils.setPartVisibility(entity, visible || LevelEditorConfig.GetBool("AllShowBlockerBoundsCheckbox", false), PartTypeEnum.blockerBounds);
        if (!LevelEditorConfig.GetBool("ShowMarkForNotDecor", false))
          return;
        LevelEditorController.SetNotDecorMarkVisible(entity, true);
      }
    }

    public static void SetBoundsVisibility(Core.Entity entity, bool visible)
    {
      if (entity.getComponent<EntityTransform>(EntityTransform.index).IsDecor())
      {
        EntityUtils.setPartVisibility(entity, false, PartTypeEnum.bounds);
        // Decor entities hide both their plain bounds and their game logic bounds.
        EntityUtils.setPartVisibility(entity, false, PartTypeEnum.gameLogicBounds);
        if (!LevelEditorConfig.GetBool("ShowMarkForNotDecor", false))
          return;
        LevelEditorController.SetNotDecorMarkVisible(entity, false);
      }
      else
      {
        EntityUtils.setPartVisibility(entity, visible || LevelEditorConfig.GetBool("AllShowBoundsCheckbox", false), PartTypeEnum.bounds);
        // Game logic bounds need the bounds to be shown and ShowGameLogicBounds to be set. For
        // example, visible true with ShowGameLogicBounds false shows the bounds but not the game
        // logic bounds.
        EntityUtils.setPartVisibility(entity, (visible || LevelEditorConfig.GetBool("AllShowBoundsCheckbox", false)) && LevelEditorConfig.GetBool("ShowGameLogicBounds", false), PartTypeEnum.gameLogicBounds);
        if (!LevelEditorConfig.GetBool("ShowMarkForNotDecor", false))
          return;
        LevelEditorController.SetNotDecorMarkVisible(entity, true);
      }
    }

    public static void updatePartVisibilityForSelected()
    {
      EntityHelpers.updateHotzoneVisibilityForSelected();
      EntityHelpers.updateBoundsVisibilityForSelected();
      EntityHelpers.updateBlockerBoundsVisibilityForSelected();
    }

    public static void updateHotzoneVisibilityForSelected()
    {
      // The selected-only setting and the show-all setting each turn the hotzone on.
      bool flag = LevelEditorConfig.GetBool("SelectedShowHoverHotzone", false) || LevelEditorConfig.GetBool("AllShowHoverHotzone", false);
      List<Core.Entity> entityList = SelectionManager.GetSelectedList();
      for (int index = 0; index < entityList.Count; ++index)
        EntityUtils.setPartVisibility(entityList[index], flag, PartTypeEnum.hotzone);
    }

    public static void updateBoundsVisibilityForSelected()
    {
      // One flag is worked out once and applied to every selected entity. The decor and not-decor
      // rules apply through SetBoundsVisibility.
      bool flag = LevelEditorConfig.GetBool("SelectedShowBoundsCheckbox", false) || LevelEditorConfig.GetBool("AllShowBoundsCheckbox", false);
      List<Core.Entity> entityList = SelectionManager.GetSelectedList();
      for (int index = 0; index < entityList.Count; ++index)
        EntityHelpers.SetBoundsVisibility(entityList[index], flag);
    }

    public static void updateBlockerBoundsVisibilityForSelected()
    {
      bool flag = LevelEditorConfig.GetBool("SelectedShowBlockerBoundsCheckbox", false) || LevelEditorConfig.GetBool("AllShowBlockerBoundsCheckbox", false);
      List<Core.Entity> entityList = SelectionManager.GetSelectedList();
      for (int index = 0; index < entityList.Count; ++index)
        EntityHelpers.SetBlockerBoundsVisibility(entityList[index], flag);
    }

    public static Core.Entity CloneEntityAtOffset(Core.Entity entity, UnityEngine.Vector2 offset = default (UnityEngine.Vector2))
    {
      Core.Entity clone = EntityUtils.cloneEntity(entity);
      // The clone is made clickable even if the source's collider was off or missing.
      EntityHelpers.SetColliderEnabled(clone, true);
      EntityTransform source = entity.getComponent<EntityTransform>(EntityTransform.index);
      EntityTransform target = clone.getComponent<EntityTransform>(EntityTransform.index);
      // The clone gets the source position plus the offset. With the default offset the clone sits
      // exactly on top of the source.
      target.SetX(source.GetX() + offset.x);
      target.SetY(source.GetY() + offset.y);
      target.GetBaseObject().setCalcVars(null);
      return clone;
    }

    public static void SetSelectorVisible(Core.Entity entity, bool visible, IDotSpotController controller)
    {
      SpotTypeComponent spotType = entity.getComponent<SpotTypeComponent>(SpotTypeComponent.index);
      if (spotType != null)
      {
        if (visible)
        {
          // The selector is a child spot of size 0.26 and type 3, placed 0.001 along z from its
          // parent.
          Spot selector = SpotClass.build("selector");
          selector.setup(0.26f, false);
          selector.setType((byte) 3);
          spotType.mySpot.addChild((BaseObject) selector, new UnityEngine.Vector3(), false);
          selector.transform.localPosition = new UnityEngine.Vector3(0.0f, 0.0f, 0.001f);
        }
        else
        {
          // Only the first spot named selector found is destroyed.
          Spot spot = spotType.mySpot.findChildByNameAndTypeDeep<Spot>("selector");
          if ((UnityEngine.Object) spot != (UnityEngine.Object) null)
            spot.destroy();
        }
        if (controller != null)
        {
          // A spot entity with a controller also updates its child spots and stops here.
          EntityHelpers.SetChildSpotsVisible(entity, visible, controller);
          return;
        }
      }
      // Child spots are changed only when a controller is given and the entity has a mesh animator
      // component; this check also applies to spot entities that have no controller.
      if (controller == null || entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index) == null)
        return;
      EntityHelpers.SetChildSpotsVisible(entity, visible, controller);
    }
  }
}
