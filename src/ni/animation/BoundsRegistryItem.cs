using System.Collections.Generic;
using ni.game.based;
using ni.serialization;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;

namespace ni.animation {
/// <summary>
/// One outline of an animator: a polygon of the given part type (hotzone, bounds, ...), used for
/// a sequence. The sequence is a sequence name, "name/camera", a camera name or "system_all"
/// (see PolygonPart). An auto item is drawn for one camera, myCameraIndexForAuto, and rotated
/// for the others.
/// </summary>
public class BoundsRegistryItem: ISerializable {
	private Str mySequence;
	private PartTypeEnum myPartType;
	private bool myIsAuto;
	private int myCameraIndexForAuto;
	private List<PolyPoint> myPoints = new List<PolyPoint>();

	public void setSequence(Str sequence) {
		mySequence = sequence;
	}

	public Str getSequence() {
		return mySequence;
	}

	public void setPartType(PartTypeEnum partType) {
		myPartType = partType;
	}

	public PartTypeEnum getPartType() {
		return myPartType;
	}

	public void setAuto(bool auto) {
		myIsAuto = auto;
	}

	public bool isAuto() {
		return myIsAuto;
	}

	public void setCameraIndexForAuto(int cameraIndex) {
		myCameraIndexForAuto = cameraIndex;
	}

	public int getCameraIndexForAuto() {
		return myCameraIndexForAuto;
	}

	/// <summary>
	/// The list is kept, not copied: the bounds editor gives the item and its polygon the same
	/// list, so moving the polygon's points changes the item.
	/// </summary>
	public void setPoints(List<PolyPoint> points) {
		myPoints = points;
	}

	public List<PolyPoint> getPoints() {
		return myPoints;
	}

	public void serialize(JsonSerializer serializer) {
		serializer.add("sequence", mySequence);
		serializer.add("partType", myPartType.ToString());
		serializer.addIfTrue("auto", myIsAuto);
		serializer.add("cameraIndexForAuto", myCameraIndexForAuto);
		JsonSerializer.Array array = serializer.addArray("points");
		for(int i = 0; i < myPoints.Count; i++) {
			Vector2 position = myPoints[i].Position;
			JsonSerializer pointSerializer = array.addItem();
			pointSerializer.add("x", position.x);
			pointSerializer.add("y", position.y);
		}
	}

	/// <summary>
	/// A missing part type reads as NONE, which no animator part takes.
	/// </summary>
	public void unSerialize(JsonSerializer serializer) {
		mySequence = serializer.getStr("sequence");
		myPartType = serializer.getEnum("partType", PartTypeEnum.NONE);
		myIsAuto = serializer.getBool("auto", false);
		myCameraIndexForAuto = serializer.getInt("cameraIndexForAuto", 0);
		myPoints = new List<PolyPoint>();
		JsonSerializer.Array array = serializer.getJsonSerializerArray("points");
		if(array != null) {
			for(int i = 0; i < array.size(); i++) {
				JsonSerializer pointSerializer = array.getItem(i);
				myPoints.Add(new PolyPoint(new Vector2(pointSerializer.getFloat("x"), pointSerializer.getFloat("y"))));
			}
		}
	}

	/// <summary>
	/// The points are copied, so the copy's polygon can be edited on its own; the sequence
	/// reference is shared.
	/// </summary>
	public BoundsRegistryItem clone() {
		List<PolyPoint> points = new List<PolyPoint>(myPoints.Count);
		for(int i = 0; i < myPoints.Count; i++) {
			points.Add(new PolyPoint(myPoints[i].Position));
		}

		return new BoundsRegistryItem {
			mySequence = this.mySequence,
			myPartType = this.myPartType,
			myIsAuto = this.myIsAuto,
			myCameraIndexForAuto = this.myCameraIndexForAuto,
			myPoints = points
		};
	}
}
}
