using System;
using UnityEngine;

namespace App
{
    /// <summary>
    /// Small helpers for transforms, positions and components: a vector with one coordinate
    /// replaced, a transform moved along one axis, a component found or added, a child found or
    /// attached.
    /// </summary>
    public static class PositionUtils
    {
        /// <summary>Moves the transform to world depth z, keeping its world x and y.</summary>
        public static void SetZ(this UnityEngine.Transform transform, float z)
        {
            UnityEngine.Vector3 position = transform.position;
            transform.position = new UnityEngine.Vector3(position.x, position.y, z);
        }

        /// <summary>Moves the transform to world height y, keeping its world x and z.</summary>
        public static void SetY(UnityEngine.Transform transform, float y)
        {
            UnityEngine.Vector3 position = transform.position;
            transform.position = new UnityEngine.Vector3(position.x, y, position.z);
        }

        #region Vectors with one coordinate replaced

        /// <summary>The vector with x replaced.</summary>
        public static Vector3 WithX(Vector3 vector, float x)
        {
            return new Vector3(x, vector.y, vector.z);
        }

        /// <summary>The vector with y replaced.</summary>
        public static Vector3 WithY(Vector3 vector, float y)
        {
            return new Vector3(vector.x, y, vector.z);
        }

        /// <summary>The vector with z replaced; the argument itself is left as it is.</summary>
        public static Vector3 SetZ(Vector3 vector, float z)
        {
            return new Vector3(vector.x, vector.y, z);
        }

        public static Vector3 setX(this Vector3 vector, float x)
        {
            return WithX(vector, x);
        }

        public static Vector3 changeX(this Vector3 vector, float x)
        {
            return WithX(vector, x);
        }

        public static Vector3 getLocalPositionWithX(Vector3 position, float x)
        {
            return WithX(position, x);
        }

        public static Vector3 withY(this Vector3 vector, float y)
        {
            return WithY(vector, y);
        }

        public static Vector3 setY(Vector3 vector, float y)
        {
            return WithY(vector, y);
        }

        /// <summary>
        /// The vector with y replaced (its caller passes the whole new y: the title's bottom less
        /// the stored gap).
        /// </summary>
        public static Vector3 addY(Vector3 vector, float y)
        {
            return WithY(vector, y);
        }

        public static Vector3 setZ(Vector3 vector, float z)
        {
            return SetZ(vector, z);
        }

        #endregion

        #region Transforms moved along one axis

        /// <summary>Moves the transform to world x, keeping its world y and z.</summary>
        public static void SetX(Transform transform, float x)
        {
            transform.position = WithX(transform.position, x);
        }

        /// <summary>Moves the transform to x in its parent, keeping its local y and z.</summary>
        public static void setLocalX(Transform transform, float x)
        {
            transform.localPosition = WithX(transform.localPosition, x);
        }

        /// <summary>Moves the transform to y in its parent, keeping its local x and z.</summary>
        public static void setLocalY(Transform transform, float y)
        {
            transform.localPosition = WithY(transform.localPosition, y);
        }

        /// <summary>
        /// Moves the transform to world depth z, keeping its world x and y; depth orders windows
        /// and layers, whatever window they are nested in (its caller reads the local z back).
        /// </summary>
        public static void setTransformZ(this Transform transform, float z)
        {
            transform.position = SetZ(transform.position, z);
        }

        public static void setPositionX(this Transform transform, float x)
        {
            setLocalX(transform, x);
        }

        public static void SetPositionX(Transform transform, float x)
        {
            setLocalX(transform, x);
        }

        public static void setLocalPositionXImmediately(Transform transform, float x)
        {
            setLocalX(transform, x);
        }

        public static void setPositionY(this Transform transform, float y)
        {
            setLocalY(transform, y);
        }

        public static void SetPositionY(Transform transform, float y)
        {
            setLocalY(transform, y);
        }

        public static void setLocalPositionY(Transform transform, float y)
        {
            setLocalY(transform, y);
        }

        public static void setLocalPositionYImmediately(Transform transform, float y)
        {
            setLocalY(transform, y);
        }

        public static void SetPositionZ(Transform transform, float z)
        {
            setTransformZ(transform, z);
        }

        public static void setLayer(Transform transform, float z)
        {
            setTransformZ(transform, z);
        }

        /// <summary>Sets the transform's scale in its parent.</summary>
        public static void setLocalScale(Transform transform, Vector3 scale)
        {
            transform.localScale = scale;
        }

        /// <summary>Turns the transform about Z to the given angle in degrees.</summary>
        public static void ApplyTilt(Transform transform, float angle)
        {
            transform.localRotation = Quaternion.Euler(0f, 0f, angle);
        }

        #endregion

        #region Numbers

        /// <summary>The value kept within 0..1.</summary>
        public static float clamp01(float value)
        {
            return Mathf.Clamp01(value);
        }

        /// <summary>The value kept within min..max.</summary>
        public static float clamp(float value, float min, float max)
        {
            return Mathf.Clamp(value, min, max);
        }

        #endregion

        #region Components

        /// <summary>The object's component of type T, added first when it has none.</summary>
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            if (component == null)
            {
                component = gameObject.AddComponent<T>();
            }
            return component;
        }

        public static T GetOrAddComponent<T>(this Component owner) where T : Component
        {
            return GetOrAddComponent<T>(owner.gameObject);
        }

        public static T getComponentOrAdd<T>(this Component owner) where T : Component
        {
            return GetOrAddComponent<T>(owner.gameObject);
        }

        public static T getComponent<T>(Component owner)
        {
            return owner.GetComponent<T>();
        }

        public static T GetComponent<T>(Component owner)
        {
            return owner.GetComponent<T>();
        }

        public static T addComponent<T>(GameObject gameObject) where T : Component
        {
            return gameObject.AddComponent<T>();
        }

        public static T addComponent<T>(Component owner) where T : Component
        {
            return owner.gameObject.AddComponent<T>();
        }

        #endregion

        #region Children

        /// <summary>
        /// Puts child under parent; with worldPositionStays false it keeps its local position,
        /// rotation and scale, now taken relative to the parent.
        /// </summary>
        public static void addChild(GameObject parent, GameObject child, bool worldPositionStays)
        {
            child.transform.SetParent(parent.transform, worldPositionStays);
        }

        public static void moveToParent(GameObject parent, GameObject child, bool worldPositionStays)
        {
            addChild(parent, child, worldPositionStays);
        }

        /// <summary>The first direct child with the given name, or null.</summary>
        public static Transform findChild(Transform parent, string name)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (child.name == name)
                {
                    return child;
                }
            }
            return null;
        }

        public static Transform findChildByName(Transform parent, string name)
        {
            return findChild(parent, name);
        }

        #endregion

        /// <summary>The rect's width or height, keeping its anchors.</summary>
        public static void setWidth(this RectTransform rectTransform, float width)
        {
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        }

        public static void setHeight(this RectTransform rectTransform, float height)
        {
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }

        /// <summary>Position of value in the array, or -1.</summary>
        public static int indexOf<T>(T[] array, T value)
        {
            return Array.IndexOf(array, value);
        }
    }
}
