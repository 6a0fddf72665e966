// Stand-in for the handheld runtime's core math, written for this build from how the game calls it.
// It is not the real runtime.
using System;

namespace Sce.PlayStation.Core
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

		public Vector2(float xy)
		{
			X = xy;
			Y = xy;
		}

		public static readonly Vector2 Zero = new Vector2(0.0f, 0.0f);
		public static readonly Vector2 One = new Vector2(1.0f, 1.0f);
		public static readonly Vector2 UnitX = new Vector2(1.0f, 0.0f);
		public static readonly Vector2 UnitY = new Vector2(0.0f, 1.0f);

		public float Length()
		{
			return (float)Math.Sqrt(X * X + Y * Y);
		}

		public float LengthSquared()
		{
			return X * X + Y * Y;
		}

		/// <summary>
		/// Returns the unit vector in this direction (NaN for a zero vector); this one is left as is.
		/// </summary>
		public Vector2 Normalize()
		{
			return this / Length();
		}

		/// <summary>
		/// Turned counter-clockwise by angle radians (Y up); this one is left as is.
		/// </summary>
		public Vector2 Rotate(float angle)
		{
			float c = (float)Math.Cos(angle);
			float s = (float)Math.Sin(angle);
			return new Vector2(X * c - Y * s, X * s + Y * c);
		}

		/// <summary>
		/// From this (t = 0) to the other (t = 1); this one is left as is.
		/// </summary>
		public Vector2 Lerp(Vector2 other, float t)
		{
			return this + (other - this) * t;
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
		public static Vector2 operator *(Vector2 a, Vector2 b) { return new Vector2(a.X * b.X, a.Y * b.Y); }
		public static Vector2 operator /(Vector2 a, Vector2 b) { return new Vector2(a.X / b.X, a.Y / b.Y); }
		public static Vector2 operator +(Vector2 a, float f) { return new Vector2(a.X + f, a.Y + f); }
		public static Vector2 operator -(Vector2 a, float f) { return new Vector2(a.X - f, a.Y - f); }
		public static Vector2 operator *(Vector2 a, float f) { return new Vector2(a.X * f, a.Y * f); }
		public static Vector2 operator *(float f, Vector2 a) { return new Vector2(a.X * f, a.Y * f); }
		public static Vector2 operator /(Vector2 a, float f) { return new Vector2(a.X / f, a.Y / f); }
		public static Vector2 operator +(Vector2 a) { return a; }
		public static Vector2 operator -(Vector2 a) { return new Vector2(-a.X, -a.Y); }
		public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }

		public override bool Equals(object obj) { return obj is Vector2 && this == (Vector2)obj; }
		public override int GetHashCode() { return HashCode.Combine(X, Y); }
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

		/// <summary>The alpha of a colour: the same as W.</summary>
		public float A
		{
			get { return W; }
			set { W = value; }
		}
	}

	public static class FMath
	{
		public const float PI = (float)Math.PI;
		public const float PIOVER2 = (float)(Math.PI / 2.0);

		/// <summary>
		/// Below min gives min, else above max gives max; so when min exceeds max, values below min
		/// give min and all others give max.
		/// </summary>
		public static float Clamp(float x, float min, float max)
		{
			return x < min ? min : (x > max ? max : x);
		}

		public static float Abs(float x) { return Math.Abs(x); }
		/// <summary>-1, 0 or 1.</summary>
		public static int Sign(float x) { return x > 0.0f ? 1 : (x < 0.0f ? -1 : 0); }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static float Sin(float x) { return (float)Math.Sin(x); }
		public static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
	}
}

namespace Sce.PlayStation.HighLevel.GameEngine2D.Base
{
	public struct Vector2i
	{
		public int X;
		public int Y;

		public Vector2i(int x, int y)
		{
			X = x;
			Y = y;
		}

		public static Vector2i operator /(Vector2i a, Vector2i b) { return new Vector2i(a.X / b.X, a.Y / b.Y); }
	}

	public static class RandomExtensions
	{
		/// <summary>In [0, 1).</summary>
		public static float NextFloat(this Random random)
		{
			return (float)random.NextDouble();
		}

		/// <summary>In [-1, 1).</summary>
		public static float NextSignedFloat(this Random random)
		{
			return (float)random.NextDouble() * 2.0f - 1.0f;
		}
	}
}
