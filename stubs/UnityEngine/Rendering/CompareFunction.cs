// Stand-in for Unity's UnityEngine.Rendering.CompareFunction (Unity can't be had here): Unity's values, which the game stores in materials as ints.
namespace UnityEngine.Rendering
{
    public enum CompareFunction
    {
        Disabled = 0,
        Never = 1,
        Less = 2,
        Equal = 3,
        LessEqual = 4,
        Greater = 5,
        NotEqual = 6,
        GreaterEqual = 7,
        Always = 8
    }
}
