using System.Collections.Generic;
using Collections;

namespace ni.game.based
{
  /// <summary>
  /// One layer's objects as a single list: the given lists one after another (ordinary objects,
  /// then decorations). It wraps the lists themselves, so what is added to them later shows here.
  /// </summary>
  public class LayerEntities<T> : LayerEntityList<T>
  {
    readonly List<T>[] myLists;

    public LayerEntities(List<T>[] lists)
    {
      myLists = lists;
    }

    public int GetCount()
    {
      int count = 0;
      for (int i = 0; i < myLists.Length; i++)
        count += myLists[i].Count;
      return count;
    }

    public int size() { return GetCount(); }

    /// <summary>
    /// The index runs through the lists in order; past the end it throws as a list does.
    /// </summary>
    public T GetItem(int index)
    {
      for (int i = 0; i < myLists.Length; i++)
      {
        if (index < myLists[i].Count)
          return myLists[i][index];
        index -= myLists[i].Count;
      }
      throw new System.ArgumentOutOfRangeException("index");
    }

    public T get(int index) { return GetItem(index); }
  }
}
