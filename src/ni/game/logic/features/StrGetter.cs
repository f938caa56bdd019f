using ni.utils.str;

namespace ni.game.logic.features
{
	/// <summary>
	/// Computes a string on each read, e.g. a sound path or an actor sequence that overrides the
	/// stored one while it is set.
	/// </summary>
	public delegate Str StrGetter();
}
