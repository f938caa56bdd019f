/*
 * Feature type with no behaviour of its own; everything comes from FeatureBase.
 */
using ni.game.logic.actions;
using ni.utils.str;
using ni.serialization;

namespace ni.game.logic.features
{
public class ArrivedAtPlaceFeature : FeatureBase
{
    public ArrivedAtPlaceFeature(Str bindingKey, int index, FeatureBindKeyChain chain) : base(bindingKey, index, chain)
    {
    }
}
}
