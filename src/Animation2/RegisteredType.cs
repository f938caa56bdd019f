namespace Animation2
{
    /// <summary>
    /// The index that TypeRegistry gave a component type.
    /// </summary>
    public class RegisteredType
    {
        private readonly int myIndex;

        public RegisteredType(int index)
        {
            myIndex = index;
        }

        public int getIndex() { return myIndex; }
        public int GetIndex() { return myIndex; }
    }
}
