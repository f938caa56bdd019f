/*
 * Scales a named part of a composite object. The patch writes its X and Y scale after the base
 * patch fields when serialized and reads them back with 0 as the default. On process it sets the
 * part's transform scale, applies the change and requests the part's collider. If the composite
 * has no part with that name, the patch marks itself not applicable instead.
 */
namespace ni.animation.mesh.Patch;

using UnityEngine;

public class ChangePartPatch : PartPatch
{
    float scaleX;
    float scaleY;

    public ChangePartPatch() : base("changePart")
    {
    }

    public ChangePartPatch(ni.utils.str.Str partName, float scaleX, float scaleY) : base("changePart")
    {
        this.partName = partName;
        this.scaleX = scaleX;
        this.scaleY = scaleY;
    }

    public override void serialize(ni.serialization.JsonSerializer serializer)
    {
        base.serialize(serializer);

        serializer.add("scaleX", scaleX);
        serializer.add("scaleY", scaleY);
    }

    public override void unSerialize(ni.serialization.JsonSerializer serializer)
    {
        base.unSerialize(serializer);

        // A record without these fields loads a scale of 0 on both axes.
        scaleX = serializer.getFloat("scaleX", 0f);
        scaleY = serializer.getFloat("scaleY", 0f);
    }

    protected override void process(ni.game.based.BaseObject composite)
    {
        var part = composite.getPart(partName);
        if (part != null)
        {
            part.TransformDataComponent.SetScale(scaleX, scaleY);
            part.TransformDataComponent.ApplyChanges();
            part.getCollider();
        }
        else
        {
            myIsApplicable = false;
        }
    }

    /// <summary>
    /// Only stores the new values; no part changes until process runs again.
    /// </summary>
    public void setNewValues(float scaleX, float scaleY)
    {
        this.scaleX = scaleX;
        this.scaleY = scaleY;
    }
}
