/*
 * Feature type with no behaviour of its own beyond what FeatureBase provides.
 */
using ni.utils.str;
using ni.serialization;
using ni.game.based;
using ni.game.logic.actions;

namespace ni.game.logic.features
{
public class BeforeWorkFeature : FeatureBase
{
    public BeforeWorkFeature(Str bindingKey, int index, FeatureBindKeyChain chain) : base(bindingKey, index, chain)
    {
    }
}
}
