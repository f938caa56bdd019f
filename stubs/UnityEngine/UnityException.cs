// Stand-in for Unity's UnityEngine.UnityException (Unity can't be had here): the exception the engine throws.
using System;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException()
        {
        }

        public UnityException(string message) : base(message)
        {
        }
    }
}
