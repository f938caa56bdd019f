/*
 * Keeps an ordered list of slot items and moves it to and from a JSON array named "slots"; clone
 * deep-copies each item through the item's own clone.
 */
using System.Collections.Generic;

namespace ni.animation {
public class SlotsRegistry: ni.serialization.ISerializable {
	private readonly List<SlotsRegistryItem> myItems = new List<SlotsRegistryItem>();

	public void addItem(SlotsRegistryItem slotsRegistryItem) {
		myItems.Add(slotsRegistryItem);
	}

	public void removeItem(SlotsRegistryItem slotsRegistryItem) {
		// Removes only the first matching entry, and does nothing if the item is absent.
		myItems.Remove(slotsRegistryItem);
	}

	public SlotsRegistryItem getItem(int index) {
		return myItems[index];
	}

	public int itemsCount() {
		return myItems.Count;
	}

	public void serialize(ni.serialization.JsonSerializer serializer) {
		// An empty registry writes nothing, not even an empty array.
		if(myItems.Count == 0)
			return;
		
		ni.serialization.JsonSerializer.Array jsonArray = serializer.addArray("slots");
		for(int i = 0; i < myItems.Count; ++i) {
			SlotsRegistryItem item = myItems[i];

			ni.serialization.JsonSerializer jsonSerializer = jsonArray.addItem();
			item.serialize(jsonSerializer);
		}
	}

	public void unSerialize(ni.serialization.JsonSerializer serializer) {
		// Items are appended to whatever the list already holds; if the array is missing, the list
		// is left unchanged.
		ni.serialization.JsonSerializer.Array serializerArray = serializer.getJsonSerializerArray("slots");

		if(serializerArray != null) {
			for(int i = 0; i < serializerArray.size(); ++i) {
				ni.serialization.JsonSerializer item = serializerArray.getItem(i);

				SlotsRegistryItem slotsRegistryItem = new SlotsRegistryItem();
				slotsRegistryItem.unSerialize(item);
				myItems.Add(slotsRegistryItem);

			} // end of loop
		} // end of if
	}

	public SlotsRegistry clone() {
		SlotsRegistry result = new SlotsRegistry();
		for(int i = 0; i < itemsCount(); i++) {
			result.addItem(getItem(i).clone());
		}

		return result;
	}

} // end of class
} // end of namespace
