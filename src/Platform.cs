using UnityEngine;

/// <summary>
/// A moving box the player can stand on. Whatever moves it (its animation), it measures its own
/// movement each physics step, and tells the player when it comes onto its top and leaves it.
/// </summary>
[RequireComponent(typeof(Collider))]
[AddComponentMenu("Level/Platform")]
public class Platform : MonoBehaviour {
	public Vector3 deltaMovement = Vector3.zero;	/// How far it moved in the last physics step.

	protected Vector3 lastPosition;
	protected CharacterController player;
	protected bool playerOn = false;

	/// <summary>
	/// The player's controller stands on the top: grounded, feet at the top's height and within
	/// its area widened by the controller's radius.
	/// </summary>
	protected bool IsPlayerOn() {
		Bounds bounds = collider.bounds;
		Vector3 feet = player.transform.position;
		float radius = player.radius;
		return player.isGrounded && Mathf.Abs(feet.y - bounds.max.y) < 0.1f
			&& feet.x > bounds.min.x - radius && feet.x < bounds.max.x + radius
			&& feet.z > bounds.min.z - radius && feet.z < bounds.max.z + radius;
	}

	private void Awake() {
		lastPosition = transform.position;
		player = GameObject.FindGameObjectWithTag("Player").GetComponent<CharacterController>();
	}

	private void FixedUpdate() {
		deltaMovement = transform.position - lastPosition;
		lastPosition = transform.position;

		bool on = IsPlayerOn();
		if (on != playerOn) {
			playerOn = on;
			player.SendMessage(on ? "OnPlayerOnPlatform" : "OnPlayerOffPlatform", this);
		}
	}
}
