using UnityEngine;

/// <summary>
/// The camera's interpolate state: blends from the pose the camera had on entering into the view of
/// NextStateId over InterpolateInTime seconds, then makes NextStateId current.
/// </summary>
public class InterpolateState : MonoBehaviour {

	public int NextStateId;
	public float InterpolateInTime;

	protected FiniteStateMachine camFsm;
	protected FollowCharacter views;
	protected CameraInterpolator cameraInterpolator;

	protected Vector3 startPosition;
	protected Quaternion startRotation;
	protected float enterTime;

	private void Awake()
	{
		camFsm = gameObject.GetComponent<FiniteStateMachine>();
		views = gameObject.GetComponent<FollowCharacter>();
		cameraInterpolator = gameObject.GetComponent<CameraInterpolator>();
	}

	private void OnInterpolateCameraEnter(float time)
	{
		// A blend still running shows a pose other than the one the last exec placed; start from
		// what was on screen.
		if (null == cameraInterpolator || !cameraInterpolator.TakeShownPose(out startPosition, out startRotation))
		{
			startPosition = transform.position;
			startRotation = transform.rotation;
		}
		enterTime = time;
	}

	private void OnInterpolateCameraExec(float time)
	{
		float t = InterpolateInTime > 0.0f ? (time - enterTime) / InterpolateInTime : 1.0f;
		Vector3 position;
		Quaternion rotation;
		if (views.GetView(NextStateId, time, out position, out rotation))
		{
			float weight = Mathf.SmoothStep(0.0f, 1.0f, Mathf.Clamp01(t));
			transform.position = Vector3.Lerp(startPosition, position, weight);
			transform.rotation = Quaternion.Slerp(startRotation, rotation, weight);
		}
		if (t >= 1.0f)
		{
			camFsm.State = NextStateId;
		}
	}
}
