// Stand-in for the Unity engine's physics (UnityEngine): box colliders, character controller, rigidbodies, triggers and raycasts, all as axis-aligned boxes. Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum CollisionFlags
	{
		None = 0, Sides = 1, Above = 2, Below = 4,
		CollidedSides = 1, CollidedAbove = 2, CollidedBelow = 4
	}

	public enum ForceMode { Force = 0, VelocityChange = 2 }

	public class Collider : Component
	{
		public Collider() { Physics.colliders.Add(this); }

		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		/// <summary>The world axis-aligned box of this collider.</summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		/// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
		public Rigidbody attachedRigidbody {
			get {
				for (Transform t = transform; t != null; t = t.parent) {
					Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
					if (body != null) return body;
				}
				return null;
			}
		}

		internal bool Live { get { return enabled && !destroyed && gameObject != null && gameObject.InScene && gameObject.activeInHierarchy; } }

		internal override void OnDestroyedInternal() {
			base.OnDestroyedInternal();
			Physics.colliders.Remove(this);
			Physics.overlaps.Remove(this);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public Vector3 size { get; set; } = Vector3.one;

		/// <summary>The box of all 8 scaled, rotated corners.</summary>
		public override Bounds bounds {
			get {
				Transform t = transform;
				Vector3 scale = t.lossyScale, half = Vector3.Scale(size, scale) * 0.5f, c = Vector3.Scale(center, scale);
				Quaternion rot = t.rotation;
				Bounds b = new Bounds(t.position + rot * c, Vector3.zero);
				for (int i = 0; i < 8; i++) {
					Vector3 corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
					b.Encapsulate(t.position + rot * (c + corner));
				}
				return b;
			}
		}
	}

	public class CharacterController : Collider
	{
		public float height { get; set; } = 2f;
		public float radius { get; set; } = 0.5f;
		public Vector3 center { get; set; } = Vector3.zero;
		public float stepOffset { get; set; } = 0.3f;
		/// <summary>Boxes that overlap the controller's box by less than this across the move do not block it.</summary>
		public float skinWidth { get; set; } = 0.01f;
		public Vector3 velocity { get; private set; }
		public bool isGrounded { get; private set; }

		/// <summary>An upright box at position + center, radius wide each way and height tall; it does not rotate.</summary>
		public override Bounds bounds {
			get { return new Bounds(transform.position + center, new Vector3(radius * 2f, height, radius * 2f)); }
		}

		/// <summary>Moves along y, then x, then z, stopping each axis at the first box in the way.</summary>
		public CollisionFlags Move(Vector3 motion) {
			List<Collider> solids = Physics.Solids(gameObject, false);
			List<ControllerColliderHit> hits = new List<ControllerColliderHit>();
			List<Collider> blockers = new List<Collider>();
			Vector3 dir = motion.normalized;
			Bounds box = bounds;
			Vector3 start = box.center;
			CollisionFlags flags = CollisionFlags.None;

			box.center.y += Physics.Sweep(box, 1, motion.y, solids, skinWidth, blockers);
			if (blockers.Count > 0) flags |= motion.y < 0f ? CollisionFlags.Below : CollisionFlags.Above;
			AddHits(hits, blockers, box, 1, motion, dir);
			bool grounded = (flags & CollisionFlags.Below) != 0;

			for (int axis = 0; axis < 3; axis += 2) {
				float d = Physics.Sweep(box, axis, motion[axis], solids, skinWidth, blockers);
				if (grounded && blockers.Count > 0) TryStepUp(ref box, axis, motion[axis], ref d, solids, blockers);
				box.center[axis] += d;
				if (blockers.Count > 0) flags |= CollisionFlags.Sides;
				AddHits(hits, blockers, box, axis, motion, dir);
			}

			Vector3 moved = box.center - start;
			transform.position += moved;
			isGrounded = (flags & CollisionFlags.Below) != 0;
			// As in the engine, the hit messages run inside Move, so they still see the previous move's velocity.
			foreach (ControllerColliderHit hit in hits)
				gameObject.SendMessage("OnControllerColliderHit", hit, SendMessageOptions.DontRequireReceiver);
			velocity = Time.deltaTime > 0f ? moved / Time.deltaTime : Vector3.zero;
			Physics.UpdateTriggers(this);
			return flags;
		}

		/// <summary>On ground, a box whose top is within stepOffset above the feet is climbed instead of blocking.</summary>
		void TryStepUp(ref Bounds box, int axis, float move, ref float d, List<Collider> solids, List<Collider> blockers) {
			float top = float.MinValue;
			foreach (Collider c in blockers) top = Math.Max(top, c.bounds.max.y);
			float lift = top - box.min.y;
			if (lift <= 0f || lift > stepOffset) return;
			List<Collider> stepBlockers = new List<Collider>();
			if (Physics.Sweep(box, 1, lift, solids, skinWidth, stepBlockers) < lift) return;
			Bounds raised = box;
			raised.center.y += lift;
			float d2 = Physics.Sweep(raised, axis, move, solids, skinWidth, stepBlockers);
			if (Math.Abs(d2) <= Math.Abs(d)) return;
			box = raised;
			d = d2;
			blockers.Clear();
			blockers.AddRange(stepBlockers);
		}

		void AddHits(List<ControllerColliderHit> hits, List<Collider> blockers, Bounds box, int axis, Vector3 motion, Vector3 dir) {
			foreach (Collider c in blockers) {
				Bounds b = c.bounds;
				Vector3 lo = b.min, hi = b.max, point = Vector3.zero, normal = Vector3.zero;
				for (int k = 0; k < 3; k++) point[k] = Mathf.Clamp(box.center[k], lo[k], hi[k]);
				point[axis] = motion[axis] > 0f ? lo[axis] : hi[axis];
				normal[axis] = motion[axis] > 0f ? -1f : 1f;
				hits.Add(new ControllerColliderHit(c, point, normal, dir));
			}
		}
	}

	public class ControllerColliderHit
	{
		internal ControllerColliderHit(Collider collider, Vector3 point, Vector3 normal, Vector3 moveDirection) {
			this.collider = collider;
			this.point = point;
			this.normal = normal;
			this.moveDirection = moveDirection;
		}

		public Collider collider { get; private set; }
		public GameObject gameObject { get { return collider.gameObject; } }
		public Vector3 point { get; private set; }
		public Vector3 normal { get; private set; }
		public Vector3 moveDirection { get; private set; }
	}

	public class Rigidbody : Component
	{
		const float MaxAngularVelocity = 7f, GroundFriction = 4f, AngularFriction = 4f;
		Vector3 inertia;
		bool inertiaSet;

		public Rigidbody() { Physics.bodies.Add(this); }

		public float mass { get; set; } = 1f;
		public Vector3 velocity { get; set; }
		/// <summary>Radians per second, in world axes.</summary>
		public Vector3 angularVelocity { get; set; }
		public bool isKinematic { get; set; }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }

		/// <summary>Unless set, that of a solid box the size of this object's BoxCollider (a unit cube without one).</summary>
		public Vector3 inertiaTensor {
			get {
				if (inertiaSet) return inertia;
				BoxCollider box = gameObject.GetComponent<BoxCollider>();
				Vector3 s = box != null ? Vector3.Scale(box.size, transform.lossyScale) : Vector3.one;
				return new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (mass / 12f);
			}
			set { inertia = value; inertiaSet = true; }
		}

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) {
			float inv = mass > 0f ? 1f / mass : 0f;
			velocity += Change(force, new Vector3(inv, inv, inv), mode);
		}

		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) {
			Vector3 i = inertiaTensor;
			Vector3 inv = new Vector3(i.x > 0f ? 1f / i.x : 0f, i.y > 0f ? 1f / i.y : 0f, i.z > 0f ? 1f / i.z : 0f);
			angularVelocity += Change(torque, inv, mode);
		}

		/// <summary>The force as AddForce, plus the torque it makes about the centre of the body's box.</summary>
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) {
			Collider c = gameObject.GetComponent<Collider>();
			Vector3 centre = c != null ? c.bounds.center : transform.position;
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - centre, force), mode);
		}

		static Vector3 Change(Vector3 f, Vector3 inverseMass, ForceMode mode) {
			switch (mode) {
				case ForceMode.Force: return Vector3.Scale(f, inverseMass) * Time.fixedDeltaTime;
				default: return f;
			}
		}

		internal bool Live { get { return !destroyed && gameObject != null && gameObject.InScene && gameObject.activeInHierarchy; } }

		/// <summary>Gravity, turning, then the move, stopped per axis by static boxes and pushed out of any it still overlaps.</summary>
		internal void Integrate(float dt) {
			if (!Live || isKinematic) return;
			Vector3 v = velocity;
			v.y += Physics.Gravity * dt;
			Vector3 w = Vector3.ClampMagnitude(angularVelocity, MaxAngularVelocity);
			if (w.sqrMagnitude > 0f) transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * transform.rotation;

			Collider own = gameObject.GetComponent<Collider>();
			if (own == null || !own.Live || own.isTrigger) {
				transform.position += v * dt;
				velocity = v;
				angularVelocity = w;
				return;
			}
			List<Collider> statics = Physics.Solids(gameObject, true);
			List<Collider> blockers = new List<Collider>();
			Bounds box = own.bounds;
			Vector3 start = box.center;
			bool grounded = false;
			foreach (int axis in Physics.AxisOrder) {
				box.center[axis] += Physics.Sweep(box, axis, v[axis] * dt, statics, Physics.Skin, blockers);
				if (blockers.Count == 0) continue;
				if (axis == 1 && v.y < 0f) grounded = true;
				v[axis] = 0f;
			}
			foreach (Collider c in statics) {
				Vector3 push = Physics.PushOut(box, c.bounds);
				if (push == Vector3.zero) continue;
				box.center += push;
				for (int k = 0; k < 3; k++)
					if (push[k] * v[k] < 0f) v[k] = 0f;
				if (push.y > 0f) grounded = true;
			}
			if (grounded) {
				Vector3 flat = new Vector3(v.x, 0f, v.z);
				flat = Vector3.MoveTowards(flat, Vector3.zero, GroundFriction * dt);
				v = new Vector3(flat.x, v.y, flat.z);
				w = Vector3.MoveTowards(w, Vector3.zero, AngularFriction * dt);
			}
			transform.position += box.center - start;
			velocity = v;
			angularVelocity = w;
		}

		internal override void OnDestroyedInternal() {
			base.OnDestroyedInternal();
			Physics.bodies.Remove(this);
		}
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
	}

	public static class Physics
	{
		internal const float Gravity = -9.81f, Skin = 0.005f;
		internal static readonly int[] AxisOrder = { 1, 0, 2 };
		internal static readonly List<Collider> colliders = new List<Collider>();
		internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
		/// <summary>For each controller or body collider, the triggers it overlaps now.</summary>
		internal static readonly Dictionary<Collider, List<Collider>> overlaps = new Dictionary<Collider, List<Collider>>();

		internal static void Reset() {
			colliders.Clear();
			bodies.Clear();
			overlaps.Clear();
		}

		/// <summary>One fixed step: bodies move, then every controller and body has its trigger overlaps checked.</summary>
		internal static void Step(float dt) {
			foreach (Rigidbody body in bodies.ToArray()) body.Integrate(dt);
			List<Collider> subjects = new List<Collider>(overlaps.Keys);
			foreach (Collider c in colliders)
				if (c is CharacterController && !subjects.Contains(c)) subjects.Add(c);
			foreach (Rigidbody body in bodies) {
				Collider c = body.Live ? body.gameObject.GetComponent<Collider>() : null;
				if (c != null && !subjects.Contains(c)) subjects.Add(c);
			}
			foreach (Collider c in subjects) UpdateTriggers(c);
		}

		/// <summary>Enabled non-trigger colliders of live objects other than self; staticOnly leaves out controllers and moving bodies.</summary>
		internal static List<Collider> Solids(GameObject self, bool staticOnly) {
			List<Collider> list = new List<Collider>();
			foreach (Collider c in colliders) {
				if (c.isTrigger || !c.Live || c.gameObject == self) continue;
				if (staticOnly) {
					if (c is CharacterController) continue;
					Rigidbody body = c.attachedRigidbody;
					if (body != null && !body.isKinematic) continue;
				}
				list.Add(c);
			}
			return list;
		}

		/// <summary>
		/// How far the box may move by d along the axis before it meets a box ahead of it (boxes it already
		/// overlaps do not block). blockers gets the boxes met at that distance.
		/// </summary>
		internal static float Sweep(Bounds box, int axis, float d, List<Collider> others, float skin, List<Collider> blockers) {
			blockers.Clear();
			if (d == 0f) return 0f;
			Vector3 lo = box.min, hi = box.max;
			float best = Math.Abs(d);
			foreach (Collider c in others) {
				Bounds b = c.bounds;
				Vector3 blo = b.min, bhi = b.max;
				bool across = true;
				for (int k = 0; k < 3; k++)
					if (k != axis && (blo[k] >= hi[k] - skin || bhi[k] <= lo[k] + skin)) across = false;
				if (!across) continue;
				float gap = d > 0f ? blo[axis] - hi[axis] : lo[axis] - bhi[axis];
				if (gap < -skin || gap > best) continue;
				gap = Math.Max(gap, 0f);
				if (gap < best - 1e-6f) {
					blockers.Clear();
					best = gap;
				}
				blockers.Add(c);
			}
			return blockers.Count == 0 ? d : Math.Sign(d) * best;
		}

		/// <summary>The shortest move along one axis that takes box out of other (zero when they do not overlap).</summary>
		internal static Vector3 PushOut(Bounds box, Bounds other) {
			Vector3 lo = box.min, hi = box.max, olo = other.min, ohi = other.max, push = Vector3.zero;
			float best = float.MaxValue;
			for (int k = 0; k < 3; k++) {
				float up = ohi[k] - lo[k], down = hi[k] - olo[k];
				if (up <= Skin || down <= Skin) return Vector3.zero;
				if (up < best) { best = up; push = Vector3.zero; push[k] = up; }
				if (down < best) { best = down; push = Vector3.zero; push[k] = -down; }
			}
			return push;
		}

		/// <summary>
		/// Sends OnTriggerEnter / OnTriggerExit to both sides for the triggers the subject (a controller or a
		/// body's collider) has started or stopped overlapping.
		/// </summary>
		internal static void UpdateTriggers(Collider subject) {
			List<Collider> now = new List<Collider>();
			bool counts = subject.Live && (subject is CharacterController || subject.gameObject.GetComponent<Rigidbody>() != null);
			if (counts) {
				Bounds b = subject.bounds;
				foreach (Collider c in colliders)
					if (c.isTrigger && c.Live && c.gameObject != subject.gameObject && c.bounds.Intersects(b)) now.Add(c);
			}
			List<Collider> before;
			if (!overlaps.TryGetValue(subject, out before)) before = new List<Collider>();
			if (counts) overlaps[subject] = now;
			else overlaps.Remove(subject);
			foreach (Collider c in before)
				if (!now.Contains(c)) Send(subject, c, "OnTriggerExit");
			foreach (Collider c in now)
				if (!before.Contains(c)) Send(subject, c, "OnTriggerEnter");
		}

		static void Send(Collider subject, Collider trigger, string message) {
			if (!trigger.destroyed && trigger.gameObject != null)
				trigger.gameObject.SendMessage(message, subject, SendMessageOptions.DontRequireReceiver);
			if (!subject.destroyed && subject.gameObject != null)
				subject.gameObject.SendMessage(message, trigger, SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>Every enabled non-trigger box the ray meets within maxDistance, in no set order; boxes the ray starts inside are skipped.</summary>
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity) {
			List<RaycastHit> hits = new List<RaycastHit>();
			Vector3 dir = direction.normalized;
			if (dir.sqrMagnitude == 0f) return hits.ToArray();
			foreach (Collider c in colliders) {
				if (c.isTrigger || !c.Live) continue;
				float dist;
				Vector3 normal;
				if (!RayBox(origin, dir, c.bounds, out dist, out normal) || dist > maxDistance) continue;
				RaycastHit hit = new RaycastHit();
				hit.point = origin + dir * dist;
				hit.normal = normal;
				hit.distance = dist;
				hit.collider = c;
				hits.Add(hit);
			}
			return hits.ToArray();
		}

		static bool RayBox(Vector3 origin, Vector3 dir, Bounds b, out float dist, out Vector3 normal) {
			Vector3 lo = b.min, hi = b.max;
			dist = 0f;
			normal = Vector3.zero;
			bool inside = true;
			for (int k = 0; k < 3; k++)
				if (origin[k] <= lo[k] || origin[k] >= hi[k]) inside = false;
			if (inside) return false;
			float near = float.MinValue, far = float.MaxValue;
			int axis = -1;
			for (int k = 0; k < 3; k++) {
				if (Math.Abs(dir[k]) < 1e-9f) {
					if (origin[k] < lo[k] || origin[k] > hi[k]) return false;
					continue;
				}
				float t1 = (lo[k] - origin[k]) / dir[k], t2 = (hi[k] - origin[k]) / dir[k];
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
				if (t1 > near) { near = t1; axis = k; }
				far = Math.Min(far, t2);
				if (near > far) return false;
			}
			if (axis < 0 || near < 0f) return false;
			dist = near;
			normal[axis] = dir[axis] > 0f ? -1f : 1f;
			return true;
		}
	}
}
