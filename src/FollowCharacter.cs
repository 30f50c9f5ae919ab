using UnityEngine;
using SBS.Core;

/// <summary>
/// The camera views that follow the player: follow, slide, super run, respawn and trick. Offsets are
/// in a frame that turns with the player's smoothed heading (x right, y up, z ahead).
/// </summary>
public class FollowCharacter : MonoBehaviour {

	public class ShakeData {
		public float duration;
		public float amplitude;
		public float interval;
		/// <summary>
		/// Shakes for duration seconds, moving the camera by up to amplitude metres (fading to
		/// nothing at the end) and picking a new offset every interval seconds.
		/// </summary>
		public ShakeData(float _duration, float _amplitude, float _interval) {
			duration = _duration;
			amplitude = _amplitude;
			interval = _interval;
		}
	}

	public Vector3 defaultSource = new Vector3(0.0f, 2.4f, -4.5f);
	public Vector3 defaultTarget = new Vector3(0.0f, 1.2f, 3.0f);
	public Vector3 slideSource = new Vector3(0.0f, 3.0f, -4.0f);
	public Vector3 slideTarget = new Vector3(0.0f, 0.0f, 4.0f);
	public Vector3 superRunSource = new Vector3(0.0f, 1.6f, -6.0f);
	public Vector3 superRunTarget = new Vector3(0.0f, 1.2f, 5.0f);

	public float offsetSmoothing = 2.0f;
	public float headingSmoothing = 3.0f;
	public float lateralSmoothing = 8.0f;
	public float heightSmoothing = 5.0f;
	public float maxHeadingAngle = 30.0f;
	public float teleportDistance = 3.0f;
	public float maxViewStep = 0.5f;

	public string trickClip = "camera_trick";
	public Vector3 trickTarget = new Vector3(0.0f, 1.0f, 0.0f);
	public float trickDistance = 4.0f;
	public float trickHeight = 0.8f;
	public float trickOrbit = 150.0f;

	protected GameObject player;

	protected Vector3 source;
	protected Vector3 target;
	protected Vector3 wantedSource;
	protected Vector3 wantedTarget;

	protected bool pivotValid = false;
	protected Vector3 pivot;
	protected float heading;
	protected float lastViewTime;
	protected Vector3 lastPlayerPosition;

	protected ShakeData shake;
	protected float shakeStartTime;
	protected float nextShakeTime;
	protected Vector3 shakeOffset;

	protected float trickHeading;
	protected bool trickEnded;

	private void Awake()
	{
		player = GameObject.FindGameObjectWithTag("Player");
		source = wantedSource = defaultSource;
		target = wantedTarget = defaultTarget;
	}

	private void StartShakeCamera(ShakeData data)
	{
		shake = data;
		shakeStartTime = TimeManager.Instance.MasterSource.TotalTime;
		nextShakeTime = shakeStartTime;
	}

	private void StopShakeCamera()
	{
		shake = null;
	}

	private void InterpolateTo(Tuple<Vector3, Vector3> sourceAndTarget)
	{
		wantedSource = sourceAndTarget.First;
		wantedTarget = sourceAndTarget.Second;
	}

	private void RestoreDefaultCamera()
	{
		wantedSource = defaultSource;
		wantedTarget = defaultTarget;
	}

	private void OnResetPivot()
	{
		pivotValid = false;
	}

	private void OnFollowCameraExec(float time)
	{
		Place(FR2_CameraManager.CamStates.follow, time);
	}

	private void OnSlideCameraExec(float time)
	{
		Place(FR2_CameraManager.CamStates.slide, time);
	}

	private void OnSuperRunCameraExec(float time)
	{
		Place(FR2_CameraManager.CamStates.superRun, time);
	}

	private void OnRespawnCameraExec(float time)
	{
		Place(FR2_CameraManager.CamStates.respawn, time);
	}

	private void OnTrickCameraEnter(float time)
	{
		UpdatePivot(time);
		trickHeading = heading;
		trickEnded = false;
		animation.Play(trickClip);
		animation[trickClip].time = 0.0f;
	}

	private void OnTrickCameraExec(float time)
	{
		// The clip only paces the view; when it has played through, the trick is over.
		if (!trickEnded && animation[trickClip].normalizedTime >= 1.0f)
		{
			trickEnded = true;
			LevelRoot.Instance.BroadcastMessage("OnEndTrickCamera");
			return;
		}
		Place(FR2_CameraManager.CamStates.trick, time);
	}

	private void OnTrickCameraExit(float time)
	{
		animation.Stop(trickClip);
	}

	protected void Place(FR2_CameraManager.CamStates state, float time)
	{
		Vector3 position;
		Quaternion rotation;
		if (GetView((int)state, time, out position, out rotation))
		{
			transform.position = position;
			transform.rotation = rotation;
		}
	}

	/// <summary>
	/// The pose of a state's view at the given master time, without touching the camera; false for
	/// states whose view is not kept here.
	/// </summary>
	public bool GetView(int state, float time, out Vector3 position, out Quaternion rotation)
	{
		switch ((FR2_CameraManager.CamStates)state)
		{
			case FR2_CameraManager.CamStates.follow:
				UpdatePivot(time);
				Frame(source, target, time, out position, out rotation);
				return true;
			case FR2_CameraManager.CamStates.slide:
				UpdatePivot(time);
				Frame(slideSource, slideTarget, time, out position, out rotation);
				return true;
			case FR2_CameraManager.CamStates.superRun:
				UpdatePivot(time);
				Frame(superRunSource, superRunTarget, time, out position, out rotation);
				return true;
			case FR2_CameraManager.CamStates.respawn:
				source = wantedSource;
				target = wantedTarget;
				ResetPivot(time);
				Frame(source, target, time, out position, out rotation);
				return true;
			case FR2_CameraManager.CamStates.trick:
				float orbit = trickOrbit * Mathf.SmoothStep(0.0f, 1.0f, Mathf.Clamp01(animation[trickClip].normalizedTime));
				Vector3 look = player.transform.position + trickTarget;
				position = look + Quaternion.Euler(0.0f, trickHeading + orbit, 0.0f) * new Vector3(0.0f, trickHeight, -trickDistance);
				rotation = LookFrom(position, look);
				return true;
		}
		position = transform.position;
		rotation = transform.rotation;
		return false;
	}

	/// <summary>
	/// Moves the pivot after the player: fully along the heading, smoothly sideways and in height.
	/// A teleport (respawn, reset) or a long gap since the last view starts it again at the player.
	/// </summary>
	protected void UpdatePivot(float time)
	{
		Vector3 playerPosition = player.transform.position;
		float dt = time - lastViewTime;
		if (!pivotValid || dt < 0.0f || dt > maxViewStep || (playerPosition - lastPlayerPosition).magnitude > teleportDistance)
		{
			ResetPivot(time);
			return;
		}
		lastViewTime = time;
		lastPlayerPosition = playerPosition;

		heading += DeltaAngle(heading, PlayerHeading()) * Smooth(headingSmoothing, dt);
		Quaternion frame = Quaternion.Euler(0.0f, heading, 0.0f);
		Vector3 forward = frame * Vector3.forward;
		Vector3 right = frame * Vector3.right;
		Vector3 delta = playerPosition - pivot;
		pivot += forward * Vector3.Dot(delta, forward)
			+ right * (Vector3.Dot(delta, right) * Smooth(lateralSmoothing, dt))
			+ Vector3.up * (delta.y * Smooth(heightSmoothing, dt));

		source = Vector3.Lerp(source, wantedSource, Smooth(offsetSmoothing, dt));
		target = Vector3.Lerp(target, wantedTarget, Smooth(offsetSmoothing, dt));
	}

	protected void ResetPivot(float time)
	{
		pivotValid = true;
		pivot = player.transform.position;
		heading = PlayerHeading();
		lastViewTime = time;
		lastPlayerPosition = pivot;
	}

	protected void Frame(Vector3 frameSource, Vector3 frameTarget, float time, out Vector3 position, out Quaternion rotation)
	{
		Quaternion frame = Quaternion.Euler(0.0f, heading, 0.0f);
		position = pivot + frame * frameSource + ShakeOffset(time);
		rotation = LookFrom(position, pivot + frame * frameTarget);
	}

	protected Vector3 ShakeOffset(float time)
	{
		if (shake == null)
		{
			return Vector3.zero;
		}
		float elapsed = time - shakeStartTime;
		if (elapsed >= shake.duration)
		{
			shake = null;
			return Vector3.zero;
		}
		if (time >= nextShakeTime)
		{
			shakeOffset = Random.insideUnitSphere * (shake.amplitude * (1.0f - Mathf.Clamp01(elapsed / shake.duration)));
			nextShakeTime = time + shake.interval;
		}
		return shakeOffset;
	}

	/// <summary>
	/// The player's facing as a yaw in degrees, kept within maxHeadingAngle of the course direction.
	/// </summary>
	protected float PlayerHeading()
	{
		Vector3 facing = player.transform.forward;
		if (facing.x * facing.x + facing.z * facing.z < 0.0001f)
		{
			return heading;
		}
		Vector3 course = LevelRoot.Instance.transform.forward;
		float courseYaw = Mathf.Atan2(course.x, course.z) * Mathf.Rad2Deg;
		float yaw = Mathf.Atan2(facing.x, facing.z) * Mathf.Rad2Deg;
		return courseYaw + Mathf.Clamp(DeltaAngle(courseYaw, yaw), -maxHeadingAngle, maxHeadingAngle);
	}

	protected Quaternion LookFrom(Vector3 position, Vector3 look)
	{
		Vector3 direction = look - position;
		if (Vector3.Dot(direction, direction) < 0.000001f)
		{
			return transform.rotation;
		}
		return Quaternion.LookRotation(direction, Vector3.up);
	}

	protected static float DeltaAngle(float from, float to)
	{
		float delta = (to - from) % 360.0f;
		if (delta > 180.0f) delta -= 360.0f;
		else if (delta < -180.0f) delta += 360.0f;
		return delta;
	}

	/// <summary>
	/// The share of the remaining gap to close over dt when the gap halves rate times per second.
	/// </summary>
	protected static float Smooth(float rate, float dt)
	{
		return 1.0f - Mathf.Pow(2.0f, -rate * dt);
	}
}
