/*
 * A marker attribute for methods; it carries no data, only its presence.
 */
using System;



namespace App
{
    [AttributeUsage(AttributeTargets.Method)]
    public class FieldMarkerAttribute : Attribute
    {
    }
}
