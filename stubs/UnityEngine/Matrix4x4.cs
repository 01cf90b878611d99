// Part of a plain stand-in for the Unity engine, written for this project: Matrix4x4.
using System;

namespace UnityEngine
{
    // mRC is row R, column C. Points are column vectors (M * p), so TRS = T * R * S.
    public struct Matrix4x4 : IEquatable<Matrix4x4>
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public float this[int row, int column]
        {
            get => this[row + column * 4];
            set => this[row + column * 4] = value;
        }

        // Single index runs down the columns: index = row + column * 4.
        public float this[int index]
        {
            get => index switch
            {
                0 => m00, 1 => m10, 2 => m20, 3 => m30, 4 => m01, 5 => m11, 6 => m21, 7 => m31,
                8 => m02, 9 => m12, 10 => m22, 11 => m32, 12 => m03, 13 => m13, 14 => m23, 15 => m33,
                _ => throw new IndexOutOfRangeException("Invalid matrix index!")
            };
            set
            {
                switch (index)
                {
                    case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
                    case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
                    case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
                    case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
        }

        public static Matrix4x4 zero => new Matrix4x4();

        public Vector4 GetColumn(int i) => new Vector4(this[0, i], this[1, i], this[2, i], this[3, i]);

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var m = new Matrix4x4();
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    m[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
            return m;
        }

        /// <summary>
        /// Exact per element (float.Equals, so NaN matches NaN), where Unity's == compares the
        /// columns as Vector4s, which allows a small tolerance.
        /// </summary>
        public static bool operator ==(Matrix4x4 a, Matrix4x4 b) => a.Equals(b);
        public static bool operator !=(Matrix4x4 a, Matrix4x4 b) => !a.Equals(b);

        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            m00 * p.x + m01 * p.y + m02 * p.z + m03,
            m10 * p.x + m11 * p.y + m12 * p.z + m13,
            m20 * p.x + m21 * p.y + m22 * p.z + m23);

        public Vector3 MultiplyVector(Vector3 v) => new Vector3(
            m00 * v.x + m01 * v.y + m02 * v.z,
            m10 * v.x + m11 * v.y + m12 * v.z,
            m20 * v.x + m21 * v.y + m22 * v.z);

        // General inverse by cofactors; a singular matrix gives zero.
        public Matrix4x4 inverse
        {
            get
            {
                double[] a = RowMajor();
                double det = Determinant(a);
                if (Math.Abs(det) < 1e-30) return zero;
                var m = new Matrix4x4();
                for (int r = 0; r < 4; r++)
                    for (int c = 0; c < 4; c++)
                        m[r, c] = (float)(((r + c) % 2 == 0 ? 1 : -1) * Minor(a, c, r) / det);
                return m;
            }
        }

        double[] RowMajor()
        {
            var a = new double[16];
            for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) a[r * 4 + c] = this[r, c];
            return a;
        }

        static double Determinant(double[] a)
        {
            double det = 0;
            for (int c = 0; c < 4; c++) det += (c % 2 == 0 ? 1 : -1) * a[c] * Minor(a, 0, c);
            return det;
        }

        // Determinant of the 3x3 left after removing row skipR and column skipC.
        static double Minor(double[] a, int skipR, int skipC)
        {
            Span<int> r = stackalloc int[3], c = stackalloc int[3];
            for (int i = 0, k = 0; i < 4; i++) if (i != skipR) r[k++] = i * 4;
            for (int i = 0, k = 0; i < 4; i++) if (i != skipC) c[k++] = i;
            return a[r[0] + c[0]] * (a[r[1] + c[1]] * a[r[2] + c[2]] - a[r[1] + c[2]] * a[r[2] + c[1]])
                 - a[r[0] + c[1]] * (a[r[1] + c[0]] * a[r[2] + c[2]] - a[r[1] + c[2]] * a[r[2] + c[0]])
                 + a[r[0] + c[2]] * (a[r[1] + c[0]] * a[r[2] + c[1]] - a[r[1] + c[1]] * a[r[2] + c[0]]);
        }

        public static Matrix4x4 Rotate(Quaternion q)
        {
            float x = q.x, y = q.y, z = q.z, w = q.w;
            return new Matrix4x4
            {
                m00 = 1 - 2 * (y * y + z * z), m01 = 2 * (x * y - w * z), m02 = 2 * (x * z + w * y),
                m10 = 2 * (x * y + w * z), m11 = 1 - 2 * (x * x + z * z), m12 = 2 * (y * z - w * x),
                m20 = 2 * (x * z - w * y), m21 = 2 * (y * z + w * x), m22 = 1 - 2 * (x * x + y * y),
                m33 = 1
            };
        }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Matrix4x4 m = Rotate(q);
            m.m00 *= s.x; m.m10 *= s.x; m.m20 *= s.x;
            m.m01 *= s.y; m.m11 *= s.y; m.m21 *= s.y;
            m.m02 *= s.z; m.m12 *= s.z; m.m22 *= s.z;
            m.m03 = pos.x; m.m13 = pos.y; m.m23 = pos.z;
            return m;
        }

        public bool Equals(Matrix4x4 o)
        {
            for (int i = 0; i < 16; i++) if (!this[i].Equals(o[i])) return false;
            return true;
        }

        public override bool Equals(object o) => o is Matrix4x4 m && Equals(m);
        public override int GetHashCode() => HashCode.Combine(GetColumn(0), GetColumn(1), GetColumn(2), GetColumn(3));
    }
}
