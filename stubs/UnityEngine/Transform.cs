// Stand-in for the Unity engine (UnityEngine): Transform, the position, rotation, scale and hierarchy of an object. Not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		Vector3 localPos = Vector3.zero;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;
		Transform parentValue;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition {
			get { return localPos; }
			set { localPos = value; }
		}
		public Quaternion localRotation {
			get { return localRot; }
			set { localRot = value; }
		}
		public Vector3 localScale {
			get { return localScl; }
			set { localScl = value; }
		}

		public Vector3 position {
			get { return parentValue == null ? localPos : parentValue.TransformPoint(localPos); }
			set { localPos = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parentValue == null ? localRot : parentValue.rotation * localRot; }
			set { localRot = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
		}
		public Vector3 lossyScale {
			get { return parentValue == null ? localScl : Vector3.Scale(parentValue.lossyScale, localScl); }
		}

		public Vector3 localEulerAngles {
			get { return localRot.eulerAngles; }
			set { localRot = Quaternion.Euler(value); }
		}

		public Vector3 forward {
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}
		/// <summary>
		/// Read-only in this stub; Unity's Transform.right also has a setter that turns the object
		/// so its x axis faces the given direction.
		/// </summary>
		public Vector3 right { get { return rotation * Vector3.right; } }

		/// <summary>Setting the parent keeps the world position, rotation and scale.</summary>
		public Transform parent {
			get { return parentValue; }
			set { SetParent(value, true); }
		}

		public Transform root {
			get {
				Transform t = this;
				while (t.parentValue != null) t = t.parentValue;
				return t;
			}
		}

		/// <summary>
		/// Internal here and only in the two-argument form; Unity's SetParent is public and also
		/// has a one-argument overload that keeps the world position, rotation and scale.
		/// </summary>
		internal void SetParent(Transform newParent, bool keepWorld) {
			if (newParent == parentValue) return;
			for (Transform t = newParent; t != null; t = t.parentValue)
				if (t == this) return;
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			if (parentValue != null) parentValue.children.Remove(this);
			parentValue = newParent;
			if (newParent != null) newParent.children.Add(this);
			if (keepWorld) {
				position = pos;
				rotation = rot;
				Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
				localScl = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			Engine.AwakeTree(gameObject);
		}

		public int childCount { get { return children.Count; } }
		/// <summary>
		/// An index out of range throws the List's ArgumentOutOfRangeException in this stub, where
		/// Unity throws a UnityException saying the child is out of bounds.
		/// </summary>
		public Transform GetChild(int index) { return children[index]; }

		/// <summary>The descendant at a slash-separated path of child names ("a/b/c"), or null.</summary>
		public Transform Find(string name) {
			Transform t = this;
			foreach (string part in name.Split('/')) {
				Transform next = null;
				foreach (Transform child in t.children)
					if (child.name == part) { next = child; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		public Transform FindChild(string name) { return Find(name); }

		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(dir, worldUp);
		}

		public Vector3 TransformPoint(Vector3 p) {
			Vector3 v = localPos + localRot * Vector3.Scale(localScl, p);
			return parentValue == null ? v : parentValue.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint(Vector3 p) {
			if (parentValue != null) p = parentValue.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(localRot) * (p - localPos);
			return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
		}

		static float Div(float a, float b) { return b == 0f ? a : a / b; }
	}
}
