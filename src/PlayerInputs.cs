using UnityEngine;

/// <summary>
/// Turns the arrow keys into the velocity the player wants (world axes: up is +z) and the action
/// button (space, or a click that is not on the HUD) into OnActionButtonDown / OnActionButtonUp.
/// </summary>
[AddComponentMenu("Player/Inputs")]
public class PlayerInputs : MonoBehaviour {
	public Vector3 wantedVelocity = Vector3.zero;	/// World-space velocity wanted; PlayerKinematics reads it each physics step.
	public float maxVelocity = 12.0f;				/// Speed of a full arrow-key press.

	protected FR2_GameManager gameManager;
	protected FR2_CameraManager cameraManager;
	protected FR2_Interface interfaces;
	protected bool actionDown = false;
	protected float lastUpdateTime = 0.0f;			/// Master clock time of the previous Update.

	public bool IsPressingDirections() {
		return PressedDirection() != Vector3.zero;
	}

	public bool IsPressingForward(Vector3 direction) {
		direction.y = 0.0f;
		return Vector3.Dot(PressedDirection(), direction) > 0.0f;
	}

	/// <summary>
	/// Keys count only in play: the level running with no game over yet (the finish and the time-out
	/// stop the player), past the slideshow (the state is already Running under it, and its space
	/// starts play) and not paused.
	/// </summary>
	protected bool IsPlaying() {
		return gameManager.GameState == FR2_GameManager.GameStates.Running
			&& gameManager.GameOverType == FR2_GameManager.GameOverTypes.None
			&& cameraManager.CamState != FR2_CameraManager.CamStates.slideshow
			&& !TimeManager.Instance.MasterSource.IsPaused;
	}

	protected Vector3 PressedDirection() {
		if (!IsPlaying())
			return Vector3.zero;
		Vector3 direction = Vector3.zero;
		if (Input.GetKey("up")) direction.z += 1.0f;
		if (Input.GetKey("down")) direction.z -= 1.0f;
		if (Input.GetKey("left")) direction.x -= 1.0f;
		if (Input.GetKey("right")) direction.x += 1.0f;
		return direction;
	}

	private void Awake() {
		gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<FR2_GameManager>();
		cameraManager = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<FR2_CameraManager>();
		interfaces = GameObject.FindGameObjectWithTag("Interface").GetComponent<FR2_Interface>();
	}

	private void Update() {
		float now = TimeManager.Instance.MasterSource.TotalTime;
		float previousTime = lastUpdateTime;
		lastUpdateTime = now;

		wantedVelocity = PressedDirection().normalized * maxVelocity;

		if (actionDown) {
			if (!Input.GetKey("space") && !Input.GetMouseButton(0)) {
				actionDown = false;
				gameObject.SendMessage("OnActionButtonUp");
			}
		} else if (IsPlaying()) {
			// A click the interface took as a HUD button press since the last frame, or a space that
			// started play from the slideshow (perhaps inside a physics step), is not an action.
			bool click = Input.GetMouseButtonDown(0) && interfaces.LastClickPressTime < previousTime;
			if ((Input.GetKeyDown("space") || click) && gameManager.StartGameplayTime < previousTime) {
				actionDown = true;
				gameObject.SendMessage("OnActionButtonDown");
			}
		}
	}
}
