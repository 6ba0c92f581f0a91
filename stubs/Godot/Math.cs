// Stand-in for the Godot 4 engine and its C# API: the math and value types.
using System;
using System.Globalization;

namespace Godot
{
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X;
        public float Y;

        public Vector2(float x, float y) { X = x; Y = y; }

        public static Vector2 Zero => new Vector2(0, 0);
        public static Vector2 One => new Vector2(1, 1);
        public static Vector2 Up => new Vector2(0, -1);
        public static Vector2 Right => new Vector2(1, 0);

        public float Length() => MathF.Sqrt(X * X + Y * Y);
        public Vector2 Lerp(Vector2 to, float weight) => this + (to - this) * weight;

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.X, -a.Y);
        public static Vector2 operator *(Vector2 a, float s) => new Vector2(a.X * s, a.Y * s);
        public static Vector2 operator *(float s, Vector2 a) => a * s;
        public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.X * b.X, a.Y * b.Y);
        public static Vector2 operator /(Vector2 a, float s) => new Vector2(a.X / s, a.Y / s);
        public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.X / b.X, a.Y / b.Y);
        public static bool operator ==(Vector2 a, Vector2 b) => a.Equals(b);
        public static bool operator !=(Vector2 a, Vector2 b) => !a.Equals(b);

        public bool Equals(Vector2 other) => X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is Vector2 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1})", X, Y);
    }

    public struct Vector2I : IEquatable<Vector2I>
    {
        public int X;
        public int Y;

        public Vector2I(int x, int y) { X = x; Y = y; }

        public static bool operator ==(Vector2I a, Vector2I b) => a.Equals(b);
        public static bool operator !=(Vector2I a, Vector2I b) => !a.Equals(b);
        public bool Equals(Vector2I other) => X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is Vector2I v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => $"({X}, {Y})";
    }

    public struct Color : IEquatable<Color>
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public Color(float r, float g, float b, float a = 1f) { R = r; G = g; B = b; A = a; }

        public Color Lerp(Color to, float weight) => new Color(R + (to.R - R) * weight, G + (to.G - G) * weight,
            B + (to.B - B) * weight, A + (to.A - A) * weight);

        public static Color operator +(Color a, Color b) => new Color(a.R + b.R, a.G + b.G, a.B + b.B, a.A + b.A);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        public bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(R, G, B, A);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##}, {3:0.##})", R, G, B, A);
    }

    public static class Mathf
    {
        public static int FloorToInt(float s) => (int)MathF.Floor(s);
        public static int CeilToInt(float s) => (int)MathF.Ceiling(s);
        public static float Max(float a, float b) => MathF.Max(a, b);
        public static float DegToRad(float deg) => deg * MathF.PI / 180f;
        public static float Sin(float s) => MathF.Sin(s);
        public static float Cos(float s) => MathF.Cos(s);
    }

    public partial class RandomNumberGenerator : RefCounted
    {
        private ulong seed;
        private Random random;

        public RandomNumberGenerator() => Seed = (ulong)Random.Shared.NextInt64();

        public ulong Seed
        {
            get => seed;
            // Folding the 64-bit seed into System.Random gives sequences that differ from Godot's
            // generator for the same seed.
            set { seed = value; random = new Random((int)(value ^ (value >> 32))); }
        }

        public int RandiRange(int from, int to) => random.Next(from, to + 1);
        public float RandfRange(float from, float to) => from + (float)random.NextDouble() * (to - from);
    }
}
