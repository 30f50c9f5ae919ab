using UnityEngine;
using System.Collections.Generic;
using SBS.Core;

/// <summary>
/// Tells the player about the boxes around it: OnInstantHit for each box its controller touches
/// sideways during a move (so a grab happens inside PlayerKinematics' step), and each physics step
/// OnFutureHit for the nearest box ahead along its facing (a Hit with no collider when none).
/// </summary>
[RequireComponent(typeof(CharacterController))]
[AddComponentMenu("Player/ContactsHandler")]
public class PlayerContactsHandler : MonoBehaviour {
	/// <summary>
	/// A box seen from the player: heights up from the feet, widths across (x to the right),
	/// depths along the facing. Times are master clock times, 0 when not known.
	/// </summary>
	public class Hit {
		public BoxCollider collider;
		public Vector3 normal;
		public Interval<float> heights;
		public Interval<float> widths;
		public Interval<float> depths;
		public float distance;
		public float collideEnterTime;
		public float collideExitTime;
	}

	protected float lookAheadDistance = 6.0f;						/// How far ahead a future hit is looked for.
	protected float[] lookAheadHeights = { 0.25f, 0.9f, 1.55f };	/// Heights above the feet of the look-ahead rays.

	protected Dictionary<BoxCollider, float> touching = new Dictionary<BoxCollider, float>();		/// Boxes touched in this step's move, with the time the touch began.
	protected Dictionary<BoxCollider, float> touchedBefore = new Dictionary<BoxCollider, float>();	/// The same for the step before.

	protected Hit MakeHit(BoxCollider box, Vector3 normal, float distance) {
		Bounds bounds = box.bounds;
		Vector3 min = bounds.min, max = bounds.max;
		Vector3 feet = transform.position, right = transform.right, forward = transform.forward;
		float widthStart = float.MaxValue, widthEnd = float.MinValue, depthStart = float.MaxValue, depthEnd = float.MinValue;
		for (int i = 0; i < 8; ++i) {
			Vector3 corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z) - feet;
			float width = Vector3.Dot(corner, right), depth = Vector3.Dot(corner, forward);
			widthStart = Mathf.Min(widthStart, width);
			widthEnd = Mathf.Max(widthEnd, width);
			depthStart = Mathf.Min(depthStart, depth);
			depthEnd = Mathf.Max(depthEnd, depth);
		}
		Hit hit = new Hit();
		hit.collider = box;
		hit.normal = normal;
		hit.heights = Interval<float>.Create(min.y - feet.y, max.y - feet.y);
		hit.widths = Interval<float>.Create(widthStart, widthEnd);
		hit.depths = Interval<float>.Create(depthStart, depthEnd);
		hit.distance = distance;
		return hit;
	}

	private void OnControllerColliderHit(ControllerColliderHit contact) {
		BoxCollider box = contact.collider as BoxCollider;
		// Floors and ceilings are not side contacts; a box is reported once per move.
		if (null == box || Mathf.Abs(contact.normal.y) > 0.5f || touching.ContainsKey(box))
			return;
		float enterTime;
		if (!touchedBefore.TryGetValue(box, out enterTime))
			enterTime = TimeManager.Instance.MasterSource.TotalTime;
		touching.Add(box, enterTime);

		Hit hit = MakeHit(box, contact.normal, 0.0f);
		hit.collideEnterTime = enterTime;
		gameObject.SendMessage("OnInstantHit", hit);
	}

	private void FixedUpdate() {
		Dictionary<BoxCollider, float> swap = touchedBefore;
		touchedBefore = touching;
		touching = swap;
		touching.Clear();

		BoxCollider nearest = null;
		float nearestDistance = lookAheadDistance;
		Vector3 nearestNormal = Vector3.zero;
		foreach (float height in lookAheadHeights) {
			foreach (RaycastHit rayHit in Physics.RaycastAll(transform.position + Vector3.up * height, transform.forward, lookAheadDistance)) {
				BoxCollider box = rayHit.collider as BoxCollider;
				if (null != box && rayHit.distance <= nearestDistance) {
					nearest = box;
					nearestDistance = rayHit.distance;
					nearestNormal = rayHit.normal;
				}
			}
		}
		gameObject.SendMessage("OnFutureHit", (null == nearest) ? new Hit() : MakeHit(nearest, nearestNormal, nearestDistance));
	}
}
