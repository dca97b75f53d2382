// Stand-in for the game's engine (TaleWorlds.DotNet, TaleWorlds.Engine, TaleWorlds.Engine.Screens): no renderer or physics, plain values only.
using System;
using TaleWorlds.DotNet;
using TaleWorlds.Library;

namespace TaleWorlds.DotNet
{
    public class NativeObject
    {
    }
}

namespace TaleWorlds.Engine
{
    public class GameEntity : NativeObject
    {
        public MatrixFrame Frame;
        public Vec3 Velocity;
    }

    public class Scene : NativeObject
    {
    }

    public class Camera : NativeObject
    {
    }

    public class Skeleton
    {
        public MatrixFrame[] BoneFrames = new MatrixFrame[64];

        public MatrixFrame GetBoneEntitialFrameWithIndex(byte boneIndex) => BoneFrames[boneIndex];
    }

    public static class MBDebug
    {
        /// <summary>
        /// The log level, colour and filter are ignored here, and every message is printed. The
        /// game's logger uses them.
        /// </summary>
        public static void Print(string message, int logLevel, Debug.DebugColor color, ulong debugFilter) => Console.WriteLine(message);
    }
}

namespace TaleWorlds.Engine.Screens
{
    public static class ScreenManager
    {
        public static bool MouseVisible;

        public static bool GetMouseVisibility() => MouseVisible;
    }
}
