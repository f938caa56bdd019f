/*
 * Declares an abstract patch family that passes its name to BasePatch, and three concrete patches
 * whose only content is the fixed name each hands to that constructor.
 */
namespace ni.animation.mesh.Patch;

public abstract class SequencePatch : BasePatch
{
    public SequencePatch(string name) : base(name)
    {
    }
}

public class AddSequencePatch : SequencePatch
{
    public AddSequencePatch() : base("addSequence")
    {
    }
}

public class RemoveSequencePatch : SequencePatch
{
    public RemoveSequencePatch() : base("removeSequence")
    {
    }
}

public class RenameSequencePatch : SequencePatch
{
    public RenameSequencePatch() : base("renameSequence")
    {
    }
}
