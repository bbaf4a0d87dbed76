// Stand-in for the Unity engine (UnityEngine): Matrix4x4, a row-major 4x4 transform matrix (m<row><column>).
namespace UnityEngine
{
    /// <summary>
    /// A 4x4 transformation matrix.
    /// </summary>
    public struct Matrix4x4
    {
        public float m00, m01, m02, m03;

        public float m10, m11, m12, m13;

        public float m20, m21, m22, m23;

        public float m30, m31, m32, m33;

        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

        private float[] ToArray()
        {
            return new[] { m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33 };
        }

        private static Matrix4x4 FromArray(float[] a)
        {
            return new Matrix4x4
            {
                m00 = a[0], m01 = a[1], m02 = a[2], m03 = a[3],
                m10 = a[4], m11 = a[5], m12 = a[6], m13 = a[7],
                m20 = a[8], m21 = a[9], m22 = a[10], m23 = a[11],
                m30 = a[12], m31 = a[13], m32 = a[14], m33 = a[15]
            };
        }

        /// <summary>
        /// The matrix that scales, then rotates, then translates.
        /// </summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 ax = q * new Vector3(s.x, 0f, 0f), ay = q * new Vector3(0f, s.y, 0f), az = q * new Vector3(0f, 0f, s.z);
            return new Matrix4x4
            {
                m00 = ax.x, m01 = ay.x, m02 = az.x, m03 = pos.x,
                m10 = ax.y, m11 = ay.y, m12 = az.y, m13 = pos.y,
                m20 = ax.z, m21 = ay.z, m22 = az.z, m23 = pos.z,
                m33 = 1f
            };
        }

        /// <summary>
        /// The inverse matrix (all zeros when the matrix is singular).
        /// </summary>
        public Matrix4x4 inverse
        {
            get
            {
                float[] m = ToArray(), inv = identity.ToArray();
                for (int c = 0; c < 4; c++)
                {
                    int p = c;
                    for (int r = c + 1; r < 4; r++)
                    {
                        if (System.Math.Abs(m[r * 4 + c]) > System.Math.Abs(m[p * 4 + c]))
                        {
                            p = r;
                        }
                    }
                    if (System.Math.Abs(m[p * 4 + c]) < 1E-20f)
                    {
                        return new Matrix4x4();
                    }
                    float d = m[p * 4 + c];
                    for (int k = 0; k < 4; k++)
                    {
                        float t = m[c * 4 + k];
                        m[c * 4 + k] = m[p * 4 + k];
                        m[p * 4 + k] = t;
                        t = inv[c * 4 + k];
                        inv[c * 4 + k] = inv[p * 4 + k];
                        inv[p * 4 + k] = t;
                        m[c * 4 + k] /= d;
                        inv[c * 4 + k] /= d;
                    }
                    for (int r = 0; r < 4; r++)
                    {
                        float f = m[r * 4 + c];
                        for (int k = 0; k < 4 && r != c; k++)
                        {
                            m[r * 4 + k] -= f * m[c * 4 + k];
                            inv[r * 4 + k] -= f * inv[c * 4 + k];
                        }
                    }
                }
                return FromArray(inv);
            }
        }

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            float[] a = lhs.ToArray(), b = rhs.ToArray(), m = new float[16];
            for (int i = 0; i < 16; i++)
            {
                int r = i / 4 * 4, c = i % 4;
                m[i] = a[r] * b[c] + a[r + 1] * b[4 + c] + a[r + 2] * b[8 + c] + a[r + 3] * b[12 + c];
            }
            return FromArray(m);
        }

        /// <summary>
        /// Transforms a Vector4; a Vector3 converted to Vector4 has w = 0, so it is turned and scaled but not moved.
        /// </summary>
        public static Vector4 operator *(Matrix4x4 lhs, Vector4 v)
        {
            return new Vector4(
                lhs.m00 * v.x + lhs.m01 * v.y + lhs.m02 * v.z + lhs.m03 * v.w,
                lhs.m10 * v.x + lhs.m11 * v.y + lhs.m12 * v.z + lhs.m13 * v.w,
                lhs.m20 * v.x + lhs.m21 * v.y + lhs.m22 * v.z + lhs.m23 * v.w,
                lhs.m30 * v.x + lhs.m31 * v.y + lhs.m32 * v.z + lhs.m33 * v.w);
        }

        public Vector3 MultiplyPoint(Vector3 point)
        {
            Vector4 v = this * new Vector4(point.x, point.y, point.z, 1f);
            return new Vector3(v.x, v.y, v.z) / v.w;
        }

        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            Vector4 v = this * new Vector4(point.x, point.y, point.z, 1f);
            return new Vector3(v.x, v.y, v.z);
        }

        public Vector3 MultiplyVector(Vector3 vector)
        {
            return this * (Vector4)vector;
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "{0:F5}\t{1:F5}\t{2:F5}\t{3:F5}\n{4:F5}\t{5:F5}\t{6:F5}\t{7:F5}\n{8:F5}\t{9:F5}\t{10:F5}\t{11:F5}\n{12:F5}\t{13:F5}\t{14:F5}\t{15:F5}\n",
                m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33);
        }
    }
}
