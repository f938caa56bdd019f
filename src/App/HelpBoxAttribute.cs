/*
 * Attaches one or more messages, each with a severity, to a field. As a PropertyAttribute it is
 * visible to Unity's property drawing.
 */
using System;
using UnityEngine;

namespace App
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HelpBoxAttribute : PropertyAttribute
    {
        public enum MessageType
        {
            None,
            Info,
            Warning,
            Error
        }

        public string message;
        public MessageType messageType;

        /// <summary>
        /// Severity defaults to None.
        /// </summary>
        public HelpBoxAttribute(string text, MessageType type = MessageType.None)
        {
            message = text;
            messageType = type;
        }
    }
}
