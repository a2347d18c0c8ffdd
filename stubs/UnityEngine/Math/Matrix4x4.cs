// Stand-in for Unity's Matrix4x4: column-major storage, indexer [row, column].
using System;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace UnityEngine
{
    public struct Matrix4x4 : IEquatable<Matrix4x4>
    {
        // Declared column by column so index = row + 4 * column.
        public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

        public float this[int index]
        {
            get => (uint)index < 16 ? Unsafe.Add(ref m00, index) : throw new IndexOutOfRangeException();
            set { if ((uint)index >= 16) throw new IndexOutOfRangeException(); Unsafe.Add(ref m00, index) = value; }
        }

        public float this[int row, int column]
        {
            get => this[row + column * 4];
            set => this[row + column * 4] = value;
        }

        public static Matrix4x4 zero => default;
        public static Matrix4x4 identity => new() { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 c0 = q * new Vector3(s.x, 0f, 0f), c1 = q * new Vector3(0f, s.y, 0f), c2 = q * new Vector3(0f, 0f, s.z);
            return new Matrix4x4
            {
                m00 = c0.x, m10 = c0.y, m20 = c0.z,
                m01 = c1.x, m11 = c1.y, m21 = c1.z,
                m02 = c2.x, m12 = c2.y, m22 = c2.z,
                m03 = pos.x, m13 = pos.y, m23 = pos.z, m33 = 1f
            };
        }

        [JsonIgnore] public Matrix4x4 inverse => Inverse(this);

        // Gauss-Jordan elimination with partial pivoting; singular matrices give zero.
        public static Matrix4x4 Inverse(Matrix4x4 m)
        {
            Matrix4x4 r = identity;
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int i = c + 1; i < 4; i++)
                    if (MathF.Abs(m[i, c]) > MathF.Abs(m[p, c])) p = i;
                if (MathF.Abs(m[p, c]) < 1E-12f) return zero;
                for (int j = 0; j < 4; j++)
                {
                    (m[c, j], m[p, j]) = (m[p, j], m[c, j]);
                    (r[c, j], r[p, j]) = (r[p, j], r[c, j]);
                }
                float d = 1f / m[c, c];
                for (int j = 0; j < 4; j++) { m[c, j] *= d; r[c, j] *= d; }
                for (int i = 0; i < 4; i++)
                {
                    if (i == c) continue;
                    float f = m[i, c];
                    if (f == 0f) continue;
                    for (int j = 0; j < 4; j++) { m[i, j] -= f * m[c, j]; r[i, j] -= f * r[c, j]; }
                }
            }
            return r;
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            Matrix4x4 r = default;
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
            return r;
        }

        public Vector3 MultiplyPoint3x4(Vector3 p) => new(
            m00 * p.x + m01 * p.y + m02 * p.z + m03,
            m10 * p.x + m11 * p.y + m12 * p.z + m13,
            m20 * p.x + m21 * p.y + m22 * p.z + m23);

        public Vector3 MultiplyVector(Vector3 v) => new(
            m00 * v.x + m01 * v.y + m02 * v.z,
            m10 * v.x + m11 * v.y + m12 * v.z,
            m20 * v.x + m21 * v.y + m22 * v.z);

        /// <summary>
        /// Compares every entry exactly. Unity's == compares the columns as Vector4s with a small
        /// tolerance, so matrices that differ only by rounding are equal in Unity but unequal here.
        /// </summary>
        public static bool operator ==(Matrix4x4 a, Matrix4x4 b) => a.Equals(b);
        public static bool operator !=(Matrix4x4 a, Matrix4x4 b) => !a.Equals(b);

        public bool Equals(Matrix4x4 o)
        {
            for (int i = 0; i < 16; i++) if (!this[i].Equals(o[i])) return false;
            return true;
        }
        public override bool Equals(object o) => o is Matrix4x4 m && Equals(m);
        public override int GetHashCode() => HashCode.Combine(m00, m11, m22, m03, m13, m23);
    }
}
