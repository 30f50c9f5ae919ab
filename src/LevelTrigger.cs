using UnityEngine;

/// <summary>
/// A trigger volume of the level. Each time the player enters it, it sends its message to the
/// target object if one is set, else to the whole level (as the finish line sends OnFinished).
/// </summary>
[RequireComponent(typeof(Collider))]
[AddComponentMenu("Level/LevelTrigger")]
public class LevelTrigger : MonoBehaviour {
	public string message;		/// The message to send, e.g. OnSlideTrigger or OnRespawnTrigger.
	public GameObject target;	/// The object to send it to; none for the whole level.

	private void OnTriggerEnter(Collider other) {
		if (!other.gameObject.CompareTag("Player"))
			return;
		if (target != null)
			target.SendMessage(message);
		else
			LevelRoot.Instance.BroadcastMessage(message);
	}
}
