// Stand-in for the Unity engine's Mathf (UnityEngine): float maths helpers. Not the real engine.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Unity declares Mathf as a struct; here it is a static class, so code that makes or holds a
	/// Mathf value does not compile.
	/// </summary>
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Abs(float f) { return Math.Abs(f); }

		public static float Min(float a, float b) { return a < b ? a : b; }

		public static float Max(float a, float b) { return a > b ? a : b; }

		public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }
		public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }

		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }

		/// <summary>Rounds halves to even, as in Unity.</summary>
		public static int RoundToInt(float f) { return (int)Math.Round(f); }

		public static float SmoothStep(float from, float to, float t) {
			t = Clamp01(t);
			t = -2f * t * t * t + 3f * t * t;
			return to * t + from * (1f - t);
		}

		/// <summary>Wraps t into 0..length.</summary>
		public static float Repeat(float t, float length) {
			return Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
		}
	}
}
