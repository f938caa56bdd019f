/*
 * Saves, loads and applies patches that change the parts of a composite object. Each patch writes
 * its name under "patch". Loading reads that name, finds a factory in a static map filled by the
 * static constructor, builds the patch and lets it read its own fields. doPatches then runs
 * process on each patch, in list order, against the composite. Within this file only AddPartPatch
 * overrides process: it builds a MeshAnimator from a resource name and attaches it as a named
 * part, or marks itself not applicable when that fails.
 */
using System;
using App;
using Collections;
using ni.game.based;
using ni.serialization;
using ni.utils.log;
using ni.utils.str;
using UnityEngine;

namespace ni.animation.mesh.Patch {
	public abstract class BasePatch : ISerializable { //patch partTree
		/// <summary>
		/// Factories keyed by patch name. Only the names put here by the static constructor have a
		/// factory for loadFromJson.
		/// </summary>
		private static readonly HashMap<Str, PatchFabricDelegate> myPatchMap;
		private readonly string myPatchName;
		/// <summary>
		/// Starts true. AddPartPatch clears it when its animator cannot be created. doPatches does
		/// not read it.
		/// </summary>
		protected bool myIsApplicable = true;
		
		static BasePatch() {
			myPatchMap = new HashMap<Str, PatchFabricDelegate>(true, "BasePatch.myPatchMap");
			myPatchMap.Put(Str.create("changePart"), () => { return new ChangePartPatch(); });
			myPatchMap.Put(Str.create("addPart"), () => { return new AddPartPatch(); });
		}

		protected BasePatch(string name) {
			myPatchName = name;
		}

		public virtual void serialize(JsonSerializer serializer) {
			serializer.add("patch", myPatchName);
		}

		public virtual void unSerialize(JsonSerializer serializer) {
		}

		protected virtual void process(BaseObject composite) {
		}

		public bool isApplicable() {
			return myIsApplicable;
		}

		/// <summary>
		/// Writes a "patches" array only for a non-null, non-empty list, so an empty list leaves no
		/// key and loads back as null.
		/// </summary>
		public static void serializePatches(JsonSerializer serializer, ItemList<BasePatch> patches) {
			if (patches != null && patches.Count() > 0) {
				var patchesArray = serializer.addArray("patches");
				for (int i = 0; i < patches.Count(); i++) {
					var patchJSerializer = patchesArray.addItem();
					patches.Get(i).serialize(patchJSerializer);
				}
			}
		}

		public static ItemList<BasePatch> loadPatchesFromJson(JsonSerializer serializer) {
			var jsonPatchesArray = serializer.getJsonSerializerArray("patches");
			if (jsonPatchesArray != null && jsonPatchesArray.size() > 0) {
				var resultPatchers = new ItemList<BasePatch>(8);
				for (int i = 0; i < jsonPatchesArray.size(); i++) {
					// Inserting at index i appends, because i always equals the current count, so
					// file order is kept.
					resultPatchers.Insert(i, loadFromJson(jsonPatchesArray.getItem(i)));
				}

				return resultPatchers;
			}

			return null;
		}

		private static BasePatch loadFromJson(JsonSerializer commandJson) {
			var name = commandJson.getStr("patch");
			// The factory is looked up by the Str read from "patch". After the factory builds the
			// patch, unSerialize lets the subclass read its own fields.
			PatchFabricDelegate commandFabric = myPatchMap[name];
			if (commandFabric == null) {
				GameContext.GetLogger(LogLevel.error)?.Log("red", "Cannot find patchName: " + name);
			}
			
			var resultCommand = commandFabric();
			resultCommand.unSerialize(commandJson);
			return resultCommand;
		}

		/// <summary>
		/// Runs process on each patch in list order. A null list does nothing.
		/// </summary>
		public static void doPatches(MeshAnimator composite, ItemList<BasePatch> patches) {
			if (patches != null) {
				for (int i = 0; i < patches.Count(); i++) {
					var patch = patches.Get(i);
					patch.process(composite);
				}
			}
		}

		private delegate BasePatch PatchFabricDelegate();
	}

	public abstract class KeyFramePatch : BasePatch {
		protected KeyFramePatch(string name) : base(name) {
		}
	}

	public class AddKeyFramePatch : KeyFramePatch {
		public AddKeyFramePatch() : base("addKeyFrame") {
		}
	}

	public class RemoveKeyFramePatch : KeyFramePatch {
		public RemoveKeyFramePatch() : base("removeKeyFrame") {
		}
	}

	public abstract class PartPatch : BasePatch {
		protected Str partName;

		protected PartPatch(string name) : base(name) {
		}

		public override void serialize(JsonSerializer serializer) {
			base.serialize(serializer);
			serializer.add("partName", partName);
		}

		public override void unSerialize(JsonSerializer serializer) {
			partName = serializer.getStr("partName");
		}
		
		public override bool Equals(object obj) {
			if (obj == null) {
				return false;
			}

			if (GetType() != obj.GetType()) {
				return false;
			}

			var another = (PartPatch)obj;
			// Part names are compared by Str reference, so two patches are equal only when they
			// have the same runtime type and hold the same Str instance.
			return ReferenceEquals(partName, another.partName);
		}
		
		public override int GetHashCode() {
			return partName.GetHashCode();
		}

	}

	public class AddPartPatch : PartPatch {
		private Vector3 localPosition;
		private PartTypeEnum partType;
		private Str resName;

		public AddPartPatch() : base("addPart") {
		}

		public AddPartPatch(Str partName, Str resName, PartTypeEnum partType, Vector3 localPosition) : base("addPart") {
			this.partName = partName;
			this.resName = resName;
			this.partType = partType;
			this.localPosition = localPosition;
		}

		public override void serialize(JsonSerializer serializer) {
			base.serialize(serializer);
			serializer.add("partName", partName);
			serializer.add("resName", resName);
			serializer.add("partType", partType.ToString());
			// Zero coordinates are left out, and unSerialize reads missing ones as 0. A position
			// of (0, 2.5, 0) is written as just "y" and reads back unchanged.
			if (localPosition.x != 0) {
				serializer.add("x", localPosition.x);
			}

			if (localPosition.y != 0) {
				serializer.add("y", localPosition.y);
			}

			if (localPosition.z != 0) {
				serializer.add("z", localPosition.z);
			}
		}

		public override void unSerialize(JsonSerializer serializer) {
			base.unSerialize(serializer);
			partName = serializer.getStr("partName");
			resName = serializer.getStr("resName");
			// A missing partType reads back as normal.
			partType = serializer.getEnum("partType", PartTypeEnum.normal);
			localPosition = new Vector3(
				serializer.getFloat("x", 0f),
				serializer.getFloat("y", 0f),
				serializer.getFloat("z", 0f));
		}

		protected override void process(BaseObject composite) {
			// Builds a MeshAnimator from the registry JSON named by resName, starts its default
			// sequence, and attaches it to the composite under partName at localPosition.
			var animator = AnimatorRegistry.createFromJson<MeshAnimator>(resName);
			if (animator != null) {
				animator.setSequence(animator.getDefaultSequence(), SequenceSwitchType.Normal);
				composite.addPart(partName, animator, localPosition, partType);
			}
			else {
				myIsApplicable = false;
			}
		}
	}

	public class RemovePartPatch : PartPatch {
		public RemovePartPatch() : base("removePart") {
		}
	}
}
