using UnityEngine;

/// <summary>
/// Blends the camera from a given pose into the current state's view. The state's exec places the
/// camera first; the blend is applied after it, in LateUpdate. Ends when the time is up or the state
/// changes.
/// </summary>
public class CameraInterpolator : MonoBehaviour {

	protected FiniteStateMachine camFsm;

	protected bool active = false;
	protected int state;
	protected Vector3 startPosition;
	protected Quaternion startRotation;
	protected float startTime;
	protected float duration;
	protected Vector3 shownPosition;
	protected Quaternion shownRotation;

	private void Awake()
	{
		camFsm = gameObject.GetComponent<FiniteStateMachine>();
	}

	public void StartInterpolation(Vector3 position, Quaternion rotation, float time)
	{
		active = true;
		state = camFsm.State;
		startPosition = shownPosition = position;
		startRotation = shownRotation = rotation;
		startTime = TimeManager.Instance.MasterSource.TotalTime;
		duration = time;
	}

	/// <summary>
	/// Ends a running blend and gives the pose it last showed; false when none is running.
	/// </summary>
	public bool TakeShownPose(out Vector3 position, out Quaternion rotation)
	{
		position = shownPosition;
		rotation = shownRotation;
		bool wasActive = active;
		active = false;
		return wasActive;
	}

	private void LateUpdate()
	{
		if (!active)
		{
			return;
		}
		float t = duration > 0.0f ? (TimeManager.Instance.MasterSource.TotalTime - startTime) / duration : 1.0f;
		if (camFsm.State != state || t >= 1.0f)
		{
			active = false;
			return;
		}
		// Eases out: leaves the start pose at once and settles slowly into the view.
		float weight = 1.0f - (1.0f - t) * (1.0f - t) * (1.0f - t);
		shownPosition = Vector3.Lerp(startPosition, transform.position, weight);
		shownRotation = Quaternion.Slerp(startRotation, transform.rotation, weight);
		transform.position = shownPosition;
		transform.rotation = shownRotation;
	}
}
