// Stand-in for the handheld runtime's 2D engine (math part), written for this build from how the
// game calls it. It is not the real engine.
using Sce.PlayStation.Core;

namespace Sce.PlayStation.HighLevel.GameEngine2D.Base
{
	/// <summary>
	/// A box from Min to Max. Min and Max are kept as given (a flipped box has Min above or right
	/// of Max).
	/// </summary>
	public struct Bounds2
	{
		public Vector2 Min;
		public Vector2 Max;

		public Bounds2(Vector2 min, Vector2 max)
		{
			Min = min;
			Max = max;
		}

		public static Bounds2 Zero
		{
			get { return new Bounds2(new Vector2(0.0f, 0.0f), new Vector2(0.0f, 0.0f)); }
		}

		public Vector2 Size
		{
			get { return Max - Min; }
		}

		public Vector2 Center
		{
			get { return (Min + Max) * 0.5f; }
		}

		public Vector2 Point00
		{
			get { return Min; }
		}

		public Vector2 Point10
		{
			get { return new Vector2(Max.X, Min.Y); }
		}

		public Vector2 Point01
		{
			get { return new Vector2(Min.X, Max.Y); }
		}

		public Vector2 Point11
		{
			get { return Max; }
		}

		/// <summary>
		/// Edges count as inside.
		/// </summary>
		public bool IsInside(Vector2 point)
		{
			return point.X >= Min.X && point.X <= Max.X && point.Y >= Min.Y && point.Y <= Max.Y;
		}

		/// <summary>
		/// Touching edges count as overlapping.
		/// </summary>
		public bool Overlaps(Bounds2 other)
		{
			return Min.X <= other.Max.X && other.Min.X <= Max.X && Min.Y <= other.Max.Y && other.Min.Y <= Max.Y;
		}

		public static Bounds2 operator +(Bounds2 bounds, Vector2 offset)
		{
			return new Bounds2(bounds.Min + offset, bounds.Max + offset);
		}
	}

	/// <summary>
	/// A quad: T is the corner Point00, R the unit direction of its X side, S its size along its
	/// own X and Y sides (negative for a mirrored side).
	/// </summary>
	public struct TRS
	{
		public Vector2 T;
		public Vector2 R;
		public Vector2 S;

		public TRS(Bounds2 bounds)
		{
			T = bounds.Min;
			R = new Vector2(1.0f, 0.0f);
			S = bounds.Max - bounds.Min;
		}

		/// <summary>
		/// The X side, R scaled by S.X.
		/// </summary>
		public Vector2 X
		{
			get { return R * S.X; }
		}

		/// <summary>
		/// The Y side, R turned a quarter counter-clockwise and scaled by S.Y.
		/// </summary>
		public Vector2 Y
		{
			get { return new Vector2(-R.Y, R.X) * S.Y; }
		}

		public Vector2 Point00
		{
			get { return T; }
		}

		public Vector2 Point10
		{
			get { return T + X; }
		}

		public Vector2 Point01
		{
			get { return T + Y; }
		}

		public Vector2 Point11
		{
			get { return T + X + Y; }
		}

		public Vector2 Center
		{
			get { return T + (X + Y) * 0.5f; }
		}

		/// <summary>
		/// Turns the quad by angle radians (counter-clockwise) about T.
		/// </summary>
		public void Rotate(float angle)
		{
			float c = (float)System.Math.Cos(angle);
			float s = (float)System.Math.Sin(angle);
			R = new Vector2(R.X * c - R.Y * s, R.X * s + R.Y * c);
		}

		/// <summary>
		/// The axis-aligned box around the four corners.
		/// </summary>
		public Bounds2 Bounds2()
		{
			Vector2 p00 = Point00;
			Vector2 p10 = Point10;
			Vector2 p01 = Point01;
			Vector2 p11 = Point11;
			Vector2 min = new Vector2(System.Math.Min(System.Math.Min(p00.X, p10.X), System.Math.Min(p01.X, p11.X)),
			                          System.Math.Min(System.Math.Min(p00.Y, p10.Y), System.Math.Min(p01.Y, p11.Y)));
			Vector2 max = new Vector2(System.Math.Max(System.Math.Max(p00.X, p10.X), System.Math.Max(p01.X, p11.X)),
			                          System.Math.Max(System.Math.Max(p00.Y, p10.Y), System.Math.Max(p01.Y, p11.Y)));
			return new Bounds2(min, max);
		}
	}

	/// <summary>
	/// A 2D affine transform: X and Y are the images of the unit axes, Z the translation.
	/// </summary>
	public struct Matrix3
	{
		public Vector2 X;
		public Vector2 Y;
		public Vector2 Z;

		public Matrix3(Vector2 x, Vector2 y, Vector2 z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Vector2 TransformPoint(Vector2 point)
		{
			return X * point.X + Y * point.Y + Z;
		}
	}
}
