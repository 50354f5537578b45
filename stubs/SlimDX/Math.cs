// Stand-in for SlimDX's math types (Vector2/3/4, Quaternion, Matrix, Color4). The matrix work is
// handed on to SharpDX.Mathematics, whose types have the same memory layout as these.
using System;

namespace SlimDX
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 operator *(Vector2 value, float scale)
        {
            return new Vector2(value.X * scale, value.Y * scale);
        }

        public static Vector2 operator -(Vector2 value)
        {
            return new Vector2(-value.X, -value.Y);
        }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 UnitX { get { return new Vector3(1, 0, 0); } }
        public static Vector3 UnitY { get { return new Vector3(0, 1, 0); } }

        public void Normalize()
        {
            this = DX.S(SharpDX.Vector3.Normalize(DX.D(this)));
        }

        public static Vector3 operator +(Vector3 left, Vector3 right)
        {
            return new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        }

        public static Vector3 operator -(Vector3 left, Vector3 right)
        {
            return new Vector3(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
        }

        public static Vector3 operator *(Vector3 value, float scale)
        {
            return new Vector3(value.X * scale, value.Y * scale, value.Z * scale);
        }
    }

    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }

    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;
    }

    public struct Color4
    {
        public float Red;
        public float Green;
        public float Blue;
        public float Alpha;

        public Color4(float alpha, float red, float green, float blue)
        {
            Alpha = alpha;
            Red = red;
            Green = green;
            Blue = blue;
        }

        public Color4(float red, float green, float blue)
            : this(1.0f, red, green, blue)
        {
        }

        /// <summary>
        /// Packs the four channels, clamped to 0..1, as bytes A, R, G, B from the high byte down.
        /// </summary>
        public int ToArgb()
        {
            return (Byte(Alpha) << 24) | (Byte(Red) << 16) | (Byte(Green) << 8) | Byte(Blue);
        }

        public override string ToString()
        {
            return string.Format("A:{0} R:{1} G:{2} B:{3}", Alpha, Red, Green, Blue);
        }

        static int Byte(float channel)
        {
            return (int)(Math.Max(0.0f, Math.Min(1.0f, channel)) * 255.0f + 0.5f);
        }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity { get { return DX.S(SharpDX.Matrix.Identity); } }

        public static Matrix operator *(Matrix left, Matrix right)
        {
            return DX.S(DX.D(left) * DX.D(right));
        }

        public static void Multiply(ref Matrix left, ref Matrix right, out Matrix result)
        {
            result = left * right;
        }

        public void Invert()
        {
            this = DX.S(SharpDX.Matrix.Invert(DX.D(this)));
        }

        public static Matrix Transpose(Matrix matrix)
        {
            return DX.S(SharpDX.Matrix.Transpose(DX.D(matrix)));
        }

        public bool Decompose(out Vector3 scale, out Quaternion rotation, out Vector3 translation)
        {
            SharpDX.Vector3 s, t;
            SharpDX.Quaternion r;
            bool result = DX.D(this).Decompose(out s, out r, out t);
            scale = DX.S(s);
            rotation = DX.S(r);
            translation = DX.S(t);
            return result;
        }

        public static Matrix LookAtLH(Vector3 eye, Vector3 target, Vector3 up)
        {
            return DX.S(SharpDX.Matrix.LookAtLH(DX.D(eye), DX.D(target), DX.D(up)));
        }

        public static Matrix PerspectiveFovLH(float fov, float aspect, float znear, float zfar)
        {
            return DX.S(SharpDX.Matrix.PerspectiveFovLH(fov, aspect, znear, zfar));
        }

        public static Matrix RotationYawPitchRoll(float yaw, float pitch, float roll)
        {
            return DX.S(SharpDX.Matrix.RotationYawPitchRoll(yaw, pitch, roll));
        }

        public static Matrix RotationX(float angle)
        {
            return DX.S(SharpDX.Matrix.RotationX(angle));
        }

        public static Matrix RotationY(float angle)
        {
            return DX.S(SharpDX.Matrix.RotationY(angle));
        }

        public static Matrix Translation(float x, float y, float z)
        {
            return DX.S(SharpDX.Matrix.Translation(x, y, z));
        }

        public static Matrix Translation(Vector3 amount)
        {
            return Translation(amount.X, amount.Y, amount.Z);
        }

        public static Matrix Scaling(float x, float y, float z)
        {
            return DX.S(SharpDX.Matrix.Scaling(x, y, z));
        }
    }

    /// <summary>
    /// Reinterprets these types as the SharpDX ones of the same layout and back.
    /// </summary>
    static unsafe class DX
    {
        public static SharpDX.Matrix D(Matrix m) { return *(SharpDX.Matrix*)&m; }
        public static Matrix S(SharpDX.Matrix m) { return *(Matrix*)&m; }
        public static SharpDX.Vector3 D(Vector3 v) { return *(SharpDX.Vector3*)&v; }
        public static Vector3 S(SharpDX.Vector3 v) { return *(Vector3*)&v; }
        public static Quaternion S(SharpDX.Quaternion q) { return *(Quaternion*)&q; }
    }
}
