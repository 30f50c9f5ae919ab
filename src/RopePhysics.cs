using UnityEngine;

/// <summary>
/// A chain of its child links hanging under gravity from this object: child 0 hangs from it, each
/// next child from the one before, at the distances they were built with (verlet integration).
/// </summary>
[AddComponentMenu("Player/RopePhysics")]
public class RopePhysics : MonoBehaviour {
	protected const float damping = 0.98f;			/// Share of the speed kept from one step to the next.
	protected readonly Vector3 gravity = new Vector3(0.0f, -9.81f, 0.0f);

	protected Transform[] links;
	protected Vector3[] restPositions;
	protected Quaternion[] restRotations;
	protected float[] lengths;
	protected Vector3[] positions;
	protected Vector3[] previousPositions;

	/// <summary>
	/// Puts every link back at rest, where it was built.
	/// </summary>
	public void Reset() {
		for (int i = 0; i < links.Length; ++i) {
			links[i].localPosition = restPositions[i];
			links[i].localRotation = restRotations[i];
			positions[i] = previousPositions[i] = links[i].position;
		}
	}

	private void Awake() {
		int count = transform.childCount;
		links = new Transform[count];
		restPositions = new Vector3[count];
		restRotations = new Quaternion[count];
		lengths = new float[count];
		positions = new Vector3[count];
		previousPositions = new Vector3[count];
		Vector3 previous = transform.position;
		for (int i = 0; i < count; ++i) {
			links[i] = transform.GetChild(i);
			restPositions[i] = links[i].localPosition;
			restRotations[i] = links[i].localRotation;
			positions[i] = previousPositions[i] = links[i].position;
			lengths[i] = Vector3.Distance(previous, positions[i]);
			previous = positions[i];
		}
	}

	private void FixedUpdate() {
		float delta = Time.fixedDeltaTime;
		for (int i = 0; i < links.Length; ++i) {
			Vector3 current = positions[i];
			positions[i] += (current - previousPositions[i]) * damping + gravity * delta * delta;
			previousPositions[i] = current;
		}
		// From the anchor down, each link is pulled back to its length from the one above.
		Vector3 anchor = transform.position;
		for (int i = 0; i < links.Length; ++i) {
			Vector3 offset = positions[i] - anchor;
			float distance = offset.magnitude;
			if (distance > float.Epsilon)
				positions[i] = anchor + offset * (lengths[i] / distance);
			anchor = positions[i];
		}
		for (int i = 0; i < links.Length; ++i)
			links[i].position = positions[i];
	}
}
