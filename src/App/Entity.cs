using System;
using UnityEngine;

namespace App
{
    /// <summary>
    /// A field-only attribute with no data; a field can carry it at most once.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class Entity : PropertyAttribute
    {
        public Entity()
        {
        }
    }
}
