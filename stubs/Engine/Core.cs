// Part of the engine stand-in (stubs/Engine): the engine's core types (time, vectors, angles,
// string and math helpers, the platform and the reflection helper).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Engine
{
    // A span of game time in milliseconds.
    public struct TTime
    {
        private int mMilliseconds;

        public TTime(int milliseconds)
        {
            mMilliseconds = milliseconds;
        }

        public int Milliseconds
        {
            get { return mMilliseconds; }
        }

        public bool IsZero
        {
            get { return mMilliseconds == 0; }
        }

        public void Clear()
        {
            mMilliseconds = 0;
        }

        public static TTime operator +(TTime a, TTime b)
        {
            return new TTime(a.mMilliseconds + b.mMilliseconds);
        }

        public static TTime operator -(TTime a, TTime b)
        {
            return new TTime(a.mMilliseconds - b.mMilliseconds);
        }

        // Placeholders as wide as the stopwatch texts.
        public static string StopWatchString
        {
            get { return "00:00.000"; }
        }

        public static string StopWatchSignedString
        {
            get { return "+00:00.000"; }
        }

        // Writes the time as mm:ss.fff into the buffer from startIndex, over what is there.
        public void GetAsStopWatch(StringBuilder text)
        {
            GetAsStopWatch(text, 0);
        }

        public void GetAsStopWatch(StringBuilder text, int startIndex)
        {
            int ms = Math.Abs(mMilliseconds);
            string value = String.Format("{0:00}:{1:00}.{2:000}", (ms / 60000) % 100, (ms / 1000) % 60, ms % 1000);
            Write(text, startIndex, value);
        }

        // Writes the time as +mm:ss.fff or -mm:ss.fff into the buffer from startIndex.
        public void GetAsStopWatchSigned(StringBuilder text)
        {
            GetAsStopWatchSigned(text, 0);
        }

        public void GetAsStopWatchSigned(StringBuilder text, int startIndex)
        {
            Write(text, startIndex, (mMilliseconds < 0) ? "-" : "+");
            GetAsStopWatch(text, startIndex + 1);
        }

        private static void Write(StringBuilder text, int index, string value)
        {
            foreach (char c in value)
            {
                if (index < text.Length)
                    text[index] = c;
                else
                    text.Append(c);
                ++index;
            }
        }
    }

    // A position or direction in 3D.
    public struct TVector3
    {
        public float X;
        public float Y;
        public float Z;

        public TVector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public TVector3(Microsoft.Xna.Framework.Vector3 v) : this(v.X, v.Y, v.Z)
        {
        }

        public static TVector3 operator +(TVector3 a, TVector3 b)
        {
            return new TVector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static TVector3 operator -(TVector3 a, TVector3 b)
        {
            return new TVector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static TVector3 operator *(TVector3 a, float f)
        {
            return new TVector3(a.X * f, a.Y * f, a.Z * f);
        }

        public override string ToString()
        {
            return String.Format("({0:0.##}, {1:0.##}, {2:0.##})", X, Y, Z);
        }
    }

    public struct TAngle
    {
        public enum EUnits
        {
            Degrees,
            Radians
        }
    }

    // Three rotation angles.
    public struct TAngle3
    {
        private readonly float mX, mY, mZ;
        private readonly TAngle.EUnits mUnits;

        public TAngle3(float x, float y, float z, TAngle.EUnits units = TAngle.EUnits.Degrees)
        {
            mX = x;
            mY = y;
            mZ = z;
            mUnits = units;
        }
    }

    public static class CMath
    {
        public static int Max(int a, int b)
        {
            return (a > b) ? a : b;
        }
    }

    public static class CStringHelper
    {
        // Writes the digits of number from index on, left aligned, and moves index past them.
        // Never writes past the end of the buffer.
        public static void CopyNumberDigitsLeftAlign(int number, StringBuilder text, ref int index)
        {
            foreach (char c in number.ToString())
            {
                if (index >= text.Length)
                    break;
                text[index++] = c;
            }
        }

        // Fills the buffer with c from start to its end.
        public static void FillString(char c, StringBuilder text, int start)
        {
            for (int i = Math.Max(start, 0); i < text.Length; ++i)
                text[i] = c;
        }

        // The number that the text starts with, 0 when it starts with none.
        public static int StringToInt(this StringBuilder text)
        {
            int value = 0;
            for (int i = 0; i < text.Length && Char.IsDigit(text[i]); ++i)
                value = value * 10 + (text[i] - '0');
            return value;
        }
    }

    // The platform's trial and marketplace, through the guide stand-in.
    public static class CPlatform
    {
        public static bool IsDemoVersion
        {
            get { return Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode; }
        }

        public static void ShowMarketplaceDialog(Microsoft.Xna.Framework.PlayerIndex playerIndex)
        {
            Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(playerIndex);
        }
    }

    // Creates the classes named in the data files.
    public static class CReflectionHelper
    {
        private static readonly List<Assembly> sAssemblies = new List<Assembly>();

        public static void AddCurrentAssembly()
        {
            Assembly assembly = Assembly.GetCallingAssembly();
            if (!sAssemblies.Contains(assembly))
                sAssemblies.Add(assembly);
        }

        // Creates the named class with the given constructor arguments; the registered
        // assemblies are searched first, then every loaded one.
        public static object CreateInstance(string className, params object[] args)
        {
            List<Assembly> assemblies = new List<Assembly>(sAssemblies);
            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());

            foreach (Assembly assembly in assemblies)
            {
                Type type = assembly.GetType(className);
                if (type != null)
                    return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
            }

            throw new TypeLoadException("Class not found: " + className);
        }
    }
}
