using System.Collections.Generic;
using ni.serialization;

namespace ni.animation {
/// <summary>
/// The hit and bounds outlines of one animator, in order, stored under the "bounds" key of the
/// animator's entry in AnimatorRegistry's "BoundsRegistry".
/// </summary>
public class BoundsRegistry: ISerializable {
	private readonly List<BoundsRegistryItem> myItems = new List<BoundsRegistryItem>();

	public void addItem(BoundsRegistryItem boundsRegistryItem) {
		myItems.Add(boundsRegistryItem);
	}

	public void removeItem(BoundsRegistryItem boundsRegistryItem) {
		myItems.Remove(boundsRegistryItem);
	}

	public BoundsRegistryItem getItem(int index) {
		return myItems[index];
	}

	public int itemsCount() {
		return myItems.Count;
	}

	public void serialize(JsonSerializer serializer) {
		// An empty registry writes no "bounds" key; loading treats a missing key as empty.
		if(myItems.Count == 0)
			return;

		JsonSerializer.Array jsonArray = serializer.addArray("bounds");
		for(int i = 0; i < myItems.Count; ++i) {
			myItems[i].serialize(jsonArray.addItem());
		}
	}

	/// <summary>
	/// Appends to existing items rather than replacing them.
	/// </summary>
	public void unSerialize(JsonSerializer serializer) {
		JsonSerializer.Array serializerArray = serializer.getJsonSerializerArray("bounds");
		if(serializerArray != null) {
			for(int i = 0; i < serializerArray.size(); ++i) {
				BoundsRegistryItem boundsRegistryItem = new BoundsRegistryItem();
				boundsRegistryItem.unSerialize(serializerArray.getItem(i));
				myItems.Add(boundsRegistryItem);
			}
		}
	}

	/// <summary>
	/// Items are cloned, so the bounds editor can change the copy and drop it without touching
	/// the registered one.
	/// </summary>
	public BoundsRegistry clone() {
		BoundsRegistry result = new BoundsRegistry();
		for(int i = 0; i < itemsCount(); i++) {
			result.addItem(getItem(i).clone());
		}

		return result;
	}
}
}
