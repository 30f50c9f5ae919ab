// Stand-in for the Unity engine's Bounds (UnityEngine): an axis-aligned box. Not the real engine.
namespace UnityEngine
{
	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

		public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
		public Vector3 min { get { return center - extents; } set { SetMinMax(value, max); } }
		public Vector3 max { get { return center + extents; } set { SetMinMax(min, value); } }

		public void SetMinMax(Vector3 min, Vector3 max) {
			extents = (max - min) * 0.5f;
			center = min + extents;
		}

		/// <summary>True for a point inside or on the box.</summary>
		public bool Contains(Vector3 p) {
			Vector3 lo = min, hi = max;
			return p.x >= lo.x && p.x <= hi.x && p.y >= lo.y && p.y <= hi.y && p.z >= lo.z && p.z <= hi.z;
		}

		/// <summary>True when the boxes overlap or touch.</summary>
		public bool Intersects(Bounds other) {
			Vector3 lo = min, hi = max, olo = other.min, ohi = other.max;
			return lo.x <= ohi.x && hi.x >= olo.x && lo.y <= ohi.y && hi.y >= olo.y && lo.z <= ohi.z && hi.z >= olo.z;
		}

		public void Encapsulate(Vector3 point) { SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point)); }
		public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }

		public override string ToString() { return "Center: " + center + ", Extents: " + extents; }
	}
}
