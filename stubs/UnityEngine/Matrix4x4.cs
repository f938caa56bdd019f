// Stand-in for Unity's UnityEngine.Matrix4x4 (Unity can't be had here): the members the game calls, real math.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>A 4x4 matrix; mRC is row R, column C; points are columns (M * p).</summary>
    public struct Matrix4x4 : IEquatable<Matrix4x4>
    {
        // In Unity's order, column by column.
        public float m00;
        public float m10;
        public float m20;
        public float m30;
        public float m01;
        public float m11;
        public float m21;
        public float m31;
        public float m02;
        public float m12;
        public float m22;
        public float m32;
        public float m03;
        public float m13;
        public float m23;
        public float m33;

        public static Matrix4x4 identity
        {
            get
            {
                Matrix4x4 m = new Matrix4x4();
                m.m00 = 1f;
                m.m11 = 1f;
                m.m22 = 1f;
                m.m33 = 1f;
                return m;
            }
        }

        /// <summary>Translation, rotation and scale: M * p = pos + q * (s * p), s taken axis by axis.</summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 xAxis = q * new Vector3(s.x, 0f, 0f);
            Vector3 yAxis = q * new Vector3(0f, s.y, 0f);
            Vector3 zAxis = q * new Vector3(0f, 0f, s.z);
            Matrix4x4 m = new Matrix4x4();
            m.m00 = xAxis.x; m.m01 = yAxis.x; m.m02 = zAxis.x; m.m03 = pos.x;
            m.m10 = xAxis.y; m.m11 = yAxis.y; m.m12 = zAxis.y; m.m13 = pos.y;
            m.m20 = xAxis.z; m.m21 = yAxis.z; m.m22 = zAxis.z; m.m23 = pos.z;
            m.m33 = 1f;
            return m;
        }

        /// <summary>Transforms a point by the affine part only (no projective divide).</summary>
        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            return new Vector3(
                m00 * point.x + m01 * point.y + m02 * point.z + m03,
                m10 * point.x + m11 * point.y + m12 * point.z + m13,
                m20 * point.x + m21 * point.y + m22 * point.z + m23);
        }

        // The 16 elements in Unity's order (row + column * 4).
        private float[] elements()
        {
            return new float[]
            {
                m00, m10, m20, m30, m01, m11, m21, m31,
                m02, m12, m22, m32, m03, m13, m23, m33
            };
        }

        public override bool Equals(object other)
        {
            return other is Matrix4x4 && Equals((Matrix4x4)other);
        }

        public bool Equals(Matrix4x4 other)
        {
            float[] mine = elements();
            float[] theirs = other.elements();
            for (int i = 0; i < 16; i++)
            {
                if (!mine[i].Equals(theirs[i]))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            int hash = 0;
            foreach (float element in elements())
                hash = hash * 31 + element.GetHashCode();
            return hash;
        }

        /// <summary>Four lines, one a row, tab-separated, as Unity prints a matrix.</summary>
        public override string ToString()
        {
            NumberFormatInfo nf = CultureInfo.InvariantCulture.NumberFormat;
            float[] e = elements();
            string text = "";
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    text += e[row + column * 4].ToString("F5", nf);
                    text += column < 3 ? "\t" : "\n";
                }
            }
            return text;
        }
    }
}
