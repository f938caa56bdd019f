/*
 * Keeps, for each level layer, two ordered lists of entities: ordinary game objects and decor. It
 * reorders entities and moves them between lists and layers, keeping each entity's EntityTransform
 * layer and decor index in step with its list position. An entity's list is picked from its stored
 * layer and its current IsDecor flag, so removals only find the entity if those two values still
 * match the list it sits in. Each layer's two lists are also wrapped in one LayerEntities view
 * that holds the same list objects. Changes to a decor list are followed by a refresh that writes
 * each decor's position back as its decor index, unless refreshes are suppressed.
 */
using System.Collections.Generic;
using App;
using Collections;
using Components;
using Core;
using ni.events;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.based
{
  /// <summary>
  /// Declares no members beyond those inherited from AbstractEvent.
  /// </summary>
  public class LevelSavedEvent : AbstractEvent
  {
  }

  public class LevelObjectsManager
  {
    /// <summary>
    /// Per-layer combined view of the game-object and decor lists at the same index; it wraps the
    /// same list instances and is swapped together with them in swapLayers.
    /// </summary>
    readonly LayerEntities<Entity>[] myAllObjects;
    /// <summary>
    /// Indexed by layer and filled by field initialisers, which run before the constructor body, so
    /// these lists already exist when the constructor wraps them.
    /// </summary>
    readonly List<Entity>[] myGameObjects = initialiseLayers();
    readonly List<Entity>[] myDecors = initialiseLayers();

    public LevelObjectsManager()
    {
      myAllObjects = new LayerEntities<Entity>[ConfigConstants.LayersNumber()];

      // In each wrapper the game-object list comes first and the decor list second.
      for (int layer = 0; layer < ConfigConstants.LayersNumber(); ++layer)
        myAllObjects[layer] = new LayerEntities<Entity>(new List<Entity>[] { myGameObjects[layer], myDecors[layer] });
    }

    static List<Entity>[] initialiseLayers()
    {
      List<Entity>[] layers = new List<Entity>[ConfigConstants.LayersNumber()];

      for (int i = 0; i < ConfigConstants.LayersNumber(); ++i)
        layers[i] = new List<Entity>();

      return layers;
    }

    public List<Entity>[] getAllGameObjects()
    {
      return myGameObjects;
    }

    public LayerEntityList<Entity> getLayerEntities(int layer)
    {
      return myAllObjects[layer];
    }

    List<Entity> getList(int layer, EntityTransform transformComponent)
    {
      // Chooses by the flag's current value, so an entity whose flag changed without
      // changeIsDecorFlag is looked for in the other list.
      return transformComponent.IsDecor() ? myDecors[layer] : myGameObjects[layer];
    }

    /// <summary>
    /// While true, every decor index refresh is skipped, including those inside
    /// refreshAllDecorIndexes, so clear it before calling that method to catch up after a batch of
    /// edits.
    /// </summary>
    private bool mySuppressRefreshDecorIndexes = false;

    public void setSuppressRefreshDecorIndexes(bool value)
    {
      mySuppressRefreshDecorIndexes = value;
    }

    public void refreshAllDecorIndexes()
    {
      for (int layer = ConfigConstants.LayersNumber() - 1; layer >= 0; --layer)
        refreshDecorIndexes(layer);
    }

    void refreshDecorIndexes(int layer)
    {
      if (mySuppressRefreshDecorIndexes)
        return;

      List<Entity> list = myDecors[layer];

      // Decor index equals list position: for a decor list [A, B, C], A gets 0, B gets 1 and C
      // gets 2.
      for (int i = 0; i < list.Count; ++i)
        list[i].GetComponent<EntityTransform>(EntityTransform.index).SetDecorIndex(i);
    }

    /// <summary>
    /// Moves an entity whose IsDecor flag has just been flipped into the list matching the new
    /// value: a new decor leaves the game-object list for the decor list, and a cleared flag does
    /// the reverse.
    /// </summary>
    public void changeIsDecorFlag(EntityTransform transformComponent)
    {
      var entity = transformComponent.GetOwner().GetEntity();
      bool removed;
      int layer = transformComponent.GetLayer();

      // Layer -1 marks an entity not placed on any layer, so there is no list to update.
      if (layer == -1)
        return;

      if (transformComponent.IsDecor())
        removed = myGameObjects[layer].Remove(entity);
      else
        removed = myDecors[layer].Remove(entity);

      // Re-adds only when the entity was found in the old list, so a second call for the same
      // flip, or a call for an entity in neither list, adds nothing and creates no duplicate.
      if (removed)
      {
        if (transformComponent.IsDecor())
        {
          myDecors[layer].Add(entity);
          // New decors are appended at the end, then the layer's whole decor list is renumbered.
          refreshDecorIndexes(layer);
        }
        else
          myGameObjects[layer].Add(entity);
      }
    }

    /// <summary>
    /// Appends the entity at the end of the list picked by its IsDecor flag, then records the layer
    /// on its transform; it does not remove the entity from any earlier list, which is why
    /// changeEntityLayer removes it first.
    /// </summary>
    public EntityTransform addEntity(int layer, Core.Entity entity)
    {
      var transformComponent = entity.GetComponent<EntityTransform>(EntityTransform.index);
      getList(layer, transformComponent).Add(entity);
      transformComponent.SetLayer(layer);

      if (transformComponent.IsDecor())
        refreshDecorIndexes(layer);

      return transformComponent;
    }

    public void removeEntity(Core.Entity entity)
    {
      var transformComponent = entity.GetComponent<EntityTransform>(EntityTransform.index);
      // The list is found from the transform's stored layer, so this must run before that stored
      // layer changes.
      getList(transformComponent.GetLayer(), transformComponent).Remove(entity);
      SpotManager.removeSpot(entity);
    }

    public void changeEntityLayer(int layer, Core.Entity entity)
    {
      var transformComponent = entity.GetComponent<EntityTransform>(EntityTransform.index);
      // Removal uses the old layer still stored on the transform; addEntity then overwrites it
      // with the new one.
      getList(transformComponent.GetLayer(), transformComponent).Remove(entity);
      addEntity(layer, entity);
    }

    /// <summary>
    /// Swaps the entity with its neighbour one position further along its list; does nothing if it
    /// is already last.
    /// </summary>
    public void moveEntityUpOnLayer(Core.Entity entity)
    {
      var transformComponent = entity.GetComponent<EntityTransform>(EntityTransform.index);
      int layer = transformComponent.GetLayer();

      List<Entity> list = getList(layer, transformComponent);
      int index = list.IndexOf(entity);

      if (index == list.Count - 1)
        return;

      Entity anotherEntity = list[index + 1];
      list[index + 1] = entity;
      list[index] = anotherEntity;

      if (transformComponent.IsDecor())
        refreshDecorIndexes(layer);
    }

    /// <summary>
    /// Mirror of moveEntityUpOnLayer toward index 0; does nothing at index 0.
    /// </summary>
    public void moveEntityDownOnLayer(Core.Entity entity)
    {
      var transformComponent = entity.GetComponent<EntityTransform>(EntityTransform.index);
      int layer = transformComponent.GetLayer();

      List<Entity> list = getList(layer, transformComponent);
      int index = list.IndexOf(entity);

      if (index == 0)
        return;

      Entity anotherEntity = list[index - 1];
      list[index - 1] = entity;
      list[index] = anotherEntity;

      if (transformComponent.IsDecor())
        refreshDecorIndexes(layer);
    }

    // in context - with respect to intersected objects
    public void moveEntityUpOnLayerInContext(Entity entity)
    {
      // Skips past non-overlapping neighbours to land just after the nearest later entity whose
      // bounds intersect it. Example: in [A, B, C, D] with B selected and only D intersecting, the
      // target is 3; removal gives [A, C, D], and 3 equals the new count, so B is appended to give
      // [A, C, D, B].
      var transformComponent = entity.GetComponent<EntityTransform>(EntityTransform.index);
      int layer = transformComponent.GetLayer();

      List<Entity> list = getList(layer, transformComponent);
      int index = list.IndexOf(entity);

      if (index == list.Count - 1)
        return;

      int targetIndex = getContextTargetIndexUp(index, transformComponent, list);
      // Removing first shifts every later entry down by one, which is why the intersecting
      // entity's old index becomes the slot just after it.
      list.Remove(entity);

      // With no intersecting entity the target is index + 1, so after removal the entity is
      // inserted one step later, the same result as moveEntityUpOnLayer.
      if (targetIndex == list.Count)
        list.Add(entity);
      else
        list.Insert(targetIndex, entity);

      if (transformComponent.IsDecor())
        refreshDecorIndexes(layer);
    }

    public void moveEntityDownOnLayerInContext(Entity entity)
    {
      var transformComponent = entity.GetComponent<EntityTransform>(EntityTransform.index);
      int layer = transformComponent.GetLayer();

      List<Entity> list = getList(layer, transformComponent);
      int index = list.IndexOf(entity);

      if (index == 0)
        return;

      // Example: in [A, B, C, D] with C selected and only A intersecting, the target is 0; removal
      // gives [A, B, D], and insertion yields [C, A, B, D]. Earlier entries do not shift on
      // removal, so the target index is used as is.
      int targetIndex = getContextTargetIndexDown(index, transformComponent, list);
      list.Remove(entity);
      list.Insert(targetIndex, entity);

      if (transformComponent.IsDecor())
        refreshDecorIndexes(layer);
    }

    /// <summary>
    /// Scans later entries from index + 1 and returns the first one whose max bounds, at its
    /// position, intersect the selected entity's; falls back to index + 1.
    /// </summary>
    int getContextTargetIndexUp(int index, EntityTransform transformComponent, List<Entity> list)
    {
      BaseObject selectedObject               = transformComponent.GetBaseObject();
      Vector3    selectedObjectPosition       = selectedObject.transform.position;
      Bounds     selectedObjectBounds         = selectedObject.calculateMaxAABB();

      for (int i = index + 1; i < list.Count; ++i)
      {
        BaseObject                  check          = list[i].GetComponent<EntityTransform>(EntityTransform.index).GetBaseObject();
        Vector3                     checkPosition  = check.transform.position;
        Bounds                      checkBounds    = check.calculateMaxAABB();

        if (BaseObject.areIntersected(selectedObjectPosition, selectedObjectBounds, checkPosition, checkBounds))
          return i;
      }

      return index + 1;
    }

    /// <summary>
    /// Mirror scan toward index 0, returning the nearest earlier intersecting entry or index - 1.
    /// </summary>
    int getContextTargetIndexDown(int index, EntityTransform transformComponent, List<Entity> list)
    {
      BaseObject selectedObject               = transformComponent.GetBaseObject();
      Vector3    selectedObjectPosition       = selectedObject.transform.position;
      Bounds     selectedObjectBounds         = selectedObject.calculateMaxAABB();

      for (int i = index - 1; i >= 0; --i)
      {
        BaseObject                  check          = list[i].GetComponent<EntityTransform>(EntityTransform.index).GetBaseObject();
        Vector3                     checkPosition  = check.transform.position;
        Bounds                      checkBounds    = check.calculateMaxAABB();

        if (BaseObject.areIntersected(selectedObjectPosition, selectedObjectBounds, checkPosition, checkBounds))
          return i;
      }

      return index - 1;
    }

    /// <summary>
    /// Consumes the caller's list and leaves it empty. After sorting, entries are taken from the
    /// end: non-decors are dropped, and each decor is moved to index 0 of its own layer's decor
    /// list. Each later pick goes in front of the earlier ones, so within each layer the moved
    /// decors end up at the front in sorted order.
    /// </summary>
    public void moveEntityTopOnLayer(List<Entity> entities)
    {
      QuickSorter.Sort<Entity>(entities, 0, entities.Count, EntityTransform.myDecorComparator);

      while (entities.Count > 0)
      {
        var entity = entities[entities.Count - 1];
        var transformComponent = entity.GetComponent<EntityTransform>(EntityTransform.index);

        if (!transformComponent.IsDecor())
        {
          entities.RemoveAt(entities.Count - 1);
          continue;
        }

        int layer = transformComponent.GetLayer();
        List<Entity> list = myDecors[layer];
        int i = entities.IndexOf(entity);

        if (i != -1)
        {
          list.Remove(entity);
          list.Insert(0, entity);
          entities.RemoveAt(i);
        }

        // Renumbers after every moved decor, so n decors on one layer cause n refreshes.
        refreshDecorIndexes(layer);
      }
    }

    /// <summary>
    /// Same consuming pattern as moveEntityTopOnLayer, but taken from the front of the sorted list
    /// and appending each decor to the end of its layer's list, so the moved decors end up at the
    /// back in sorted order.
    /// </summary>
    public void moveEntityBottomOnLayer(List<Entity> entities)
    {
      QuickSorter.Sort<Entity>(entities, 0, entities.Count, EntityTransform.myDecorComparator);

      while (entities.Count > 0)
      {
        var entity = entities[0];
        var transformComponent = entity.GetComponent<EntityTransform>(EntityTransform.index);

        if (!transformComponent.IsDecor())
        {
          entities.RemoveAt(0);
          continue;
        }

        int layer = transformComponent.GetLayer();
        List<Entity> list = myDecors[layer];
        int i = entities.IndexOf(entity);

        if (i != -1)
        {
          list.Remove(entity);
          list.Add(entity);
          entities.RemoveAt(i);
        }

        refreshDecorIndexes(layer);
      }
    }

    public void swapLayers(int layer, int anotherLayer)
    {
      // Identical or out-of-range layers are ignored rather than treated as errors.
      if (layer == anotherLayer || layer < 0 || anotherLayer < 0 || layer >= ConfigConstants.LayersNumber() || anotherLayer >= ConfigConstants.LayersNumber())
        return;

      List<Entity> gameObjects;
      List<Entity> decors;
      List<Entity> anotherGameObjects;

      gameObjects = myGameObjects[layer];

      // Each entity's stored layer is relabelled before the lists move, so afterwards getList with
      // the stored layer finds every entity in the list it sits in.
      for (int i = 0; i < gameObjects.Count; ++i)
        gameObjects[i].GetComponent<EntityTransform>(EntityTransform.index).SetLayer(anotherLayer);

      decors = myDecors[layer];

      for (int i = 0; i < decors.Count; i++)
        decors[i].GetComponent<EntityTransform>(EntityTransform.index).SetLayer(anotherLayer);

      anotherGameObjects = myGameObjects[anotherLayer];

      for (int i = 0; i < anotherGameObjects.Count; i++)
        anotherGameObjects[i].GetComponent<EntityTransform>(EntityTransform.index).SetLayer(layer);

      List<Entity> anotherDecors = myDecors[anotherLayer];

      for (int i = 0; i < anotherDecors.Count; ++i)
        anotherDecors[i].GetComponent<EntityTransform>(EntityTransform.index).SetLayer(layer);

      // Whole list objects trade places, so order within each layer and the decor indexes stay
      // valid without a refresh.
      myGameObjects[layer] = anotherGameObjects;
      myGameObjects[anotherLayer] = gameObjects;

      myDecors[layer] = anotherDecors;
      myDecors[anotherLayer] = decors;

      // The wrappers hold the same list instances, so they are swapped as well to keep
      // getLayerEntities pointing at the right lists.
      LayerEntities<Entity> allObjects = myAllObjects[layer];
      myAllObjects[layer] = myAllObjects[anotherLayer];
      myAllObjects[anotherLayer] = allObjects;
    }

    /// <summary>
    /// A value of -1 on either side means no layer, so an entity with no old layer is only added
    /// and one with no new layer is only removed; both lists are picked with the entity's current
    /// IsDecor flag.
    /// </summary>
    public void processLayerChangedEvent(LayerChangedEvent evt)
    {
      var entity = evt.myObject.getEntity();
      var transformComponent = entity.GetComponent<EntityTransform>(EntityTransform.index);

      if (evt.myOldLayer != -1)
        getList(evt.myOldLayer, transformComponent).Remove(entity);

      if (evt.myNewLayer != -1)
      {
        getList(evt.myNewLayer, transformComponent).Add(entity);

        if (transformComponent.IsDecor())
          refreshDecorIndexes(evt.myNewLayer);
      }
    }
  }
}
