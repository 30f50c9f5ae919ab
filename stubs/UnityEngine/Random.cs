// Stand-in for the Unity engine's Random (UnityEngine): seeded random numbers. Not the real engine.
namespace UnityEngine
{
	public static class Random
	{
		static int currentSeed = System.Environment.TickCount;
		static System.Random rng = new System.Random(currentSeed);

		/// <summary>Setting the seed restarts the sequence, so a run with the same seed repeats.</summary>
		public static int seed {
			get { return currentSeed; }
			set { currentSeed = value; rng = new System.Random(value); }
		}

		/// <summary>A float in 0..1, both ends included.</summary>
		public static float value { get { return (float)(rng.Next() / (double)(int.MaxValue - 1)); } }

		/// <summary>An int from min up to but not including max (min when max is not above it).</summary>
		public static int Range(int min, int max) { return max > min ? rng.Next(min, max) : min; }

		/// <summary>A float from min to max, both included.</summary>
		public static float Range(float min, float max) { return min + (max - min) * value; }

		public static Vector3 insideUnitSphere {
			get {
				while (true) {
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}

		public static Vector3 onUnitSphere {
			get {
				while (true) {
					Vector3 v = insideUnitSphere;
					if (v.sqrMagnitude > 1e-4f) return v.normalized;
				}
			}
		}
	}
}
