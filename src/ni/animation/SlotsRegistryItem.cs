/*
 * Holds one slot's name, sequence and point; the point's z is kept in radians in memory and
 * written as degrees in JSON.
 */
namespace ni.animation {
public class SlotsRegistryItem: ni.serialization.ISerializable {
	private ni.utils.str.Str mySlotName;
	private ni.utils.str.Str mySequence;
	private UnityEngine.Vector3 myPoint;

	public void setSlotName(ni.utils.str.Str slotName) {
		mySlotName = slotName;
	}

	public ni.utils.str.Str getSlotName() {
		return mySlotName;
	}

	public void setSequence(ni.utils.str.Str sequence) {
		mySequence = sequence;
	}

	public ni.utils.str.Str getSequence() {
		return mySequence;
	}

	public void setPoint(UnityEngine.Vector3 point) {
		myPoint = point;
	}

	public UnityEngine.Vector3 getPoint() {
		return myPoint;
	}

	public void serialize(ni.serialization.JsonSerializer serializer) {
		serializer.add("name", mySlotName);
		serializer.add("sequence", mySequence);
		UnityEngine.Vector3 point = myPoint;
		// z is converted on a copy, so myPoint keeps radians; for example, 1.5708 is written as
		// about 90.
		point.z *= UnityEngine.Mathf.Rad2Deg;
		serializer.add("point", point.ToString());
	}

	public void unSerialize(ni.serialization.JsonSerializer serializer) {
		mySlotName = serializer.getStr("name");
		mySequence = serializer.getStr("sequence");
		UnityEngine.Vector3 point = ni.serialization.SerializerHelper.vector3FromString(serializer.getString("point", ""));
		// Inverse of serialize: the degrees read from JSON are turned back into radians.
		point.z *= UnityEngine.Mathf.Deg2Rad;
		myPoint = point;
	}

	public SlotsRegistryItem clone() {
		return new SlotsRegistryItem {
			mySlotName = this.mySlotName,
			mySequence = this.mySequence,
			myPoint = this.myPoint
		};
	}
} // end of class

} // end of namespace
