namespace ni.tween
{
    /// <summary>
    /// Two values kept together: a child and the alpha it had before a fade started (so the fade
    /// can bring it back to that alpha instead of to 1), or a resource name and an amount.
    /// </summary>
    public class ChildAlphaPair<TFirst, TSecond>
    {
        private readonly TFirst myFirst;
        private readonly TSecond mySecond;

        public ChildAlphaPair(TFirst first, TSecond second)
        {
            myFirst = first;
            mySecond = second;
        }

        /// <summary>The first value: the child, or the resource.</summary>
        public TFirst getFirst() { return myFirst; }

        /// <summary>The second value: the alpha, or the amount.</summary>
        public TSecond getSecond() { return mySecond; }
    }
}
