// Stand-in for the game's API (TaleWorlds.Library): plain math and paths, only the members the mod calls.
using System;

namespace TaleWorlds.Library
{
    public struct Vec3
    {
        public float x, y, z;

        public Vec3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vec3 operator +(Vec3 a, Vec3 b) => new Vec3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vec3 operator -(Vec3 a, Vec3 b) => new Vec3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vec3 operator *(Vec3 v, float f) => new Vec3(v.x * f, v.y * f, v.z * f);

        public static Vec3 CrossProduct(Vec3 a, Vec3 b) => new Vec3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        // Makes this vector unit length and returns the length it had.
        public float Normalize()
        {
            float length = (float)Math.Sqrt(x * x + y * y + z * z);
            if (length > 0f)
            {
                this = this * (1f / length);
            }
            return length;
        }

        public override string ToString() => string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    // Rows: side, forward, up.
    public struct Mat3
    {
        public Vec3 s, f, u;

        public static Mat3 Identity => new Mat3 { s = new Vec3(1f, 0f, 0f), f = new Vec3(0f, 1f, 0f), u = new Vec3(0f, 0f, 1f) };

        public Vec3 TransformToParent(Vec3 v) => s * v.x + f * v.y + u * v.z;

        // Keeps the forward direction and makes side and up square to it.
        public void Orthonormalize()
        {
            f.Normalize();
            s = Vec3.CrossProduct(f, u);
            s.Normalize();
            u = Vec3.CrossProduct(s, f);
        }
    }

    public struct MatrixFrame
    {
        public Mat3 rotation;
        public Vec3 origin;

        public MatrixFrame(Mat3 rotation, Vec3 origin)
        {
            this.rotation = rotation;
            this.origin = origin;
        }

        public MatrixFrame TransformToParent(MatrixFrame m) => new MatrixFrame(new Mat3 { s = rotation.TransformToParent(m.rotation.s), f = rotation.TransformToParent(m.rotation.f), u = rotation.TransformToParent(m.rotation.u) }, origin + rotation.TransformToParent(m.origin));
    }

    public static class BasePath
    {
        // The game's root folder: here, the folder of the running program.
        public static string Name => AppDomain.CurrentDomain.BaseDirectory;
    }

    public static class Debug
    {
        public enum DebugColor { White }
    }
}
