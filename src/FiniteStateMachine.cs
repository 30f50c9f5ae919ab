using UnityEngine;

/// <summary>
/// Component around an FSMObject; the current state runs every frame. With stateNames set (scene
/// data), state i sends "On" + stateNames[i] + "Enter", "Exec" and "Exit" with the time to the
/// components of this object. Subclasses fill fsmObject themselves instead.
/// </summary>
public class FiniteStateMachine : MonoBehaviour {
	public FSMObject fsmObject = new FSMObject();
	public int startState;
	public string[] stateNames;

	public int State {
		get { return fsmObject.State; }
		set { fsmObject.State = value; }
	}

	public void ForceUpdate() {
		fsmObject.Update();
	}

	private void Awake() {
		if (stateNames == null) {
			return;
		}
		for (int i = 0; i < stateNames.Length; i++) {
			fsmObject.AddState(i, MessageHandler("On" + stateNames[i] + "Enter"), MessageHandler("On" + stateNames[i] + "Exec"), MessageHandler("On" + stateNames[i] + "Exit"));
		}
	}

	private void Start() {
		if (stateNames != null && stateNames.Length > 0) {
			State = startState;
		}
	}

	private void Update() {
		fsmObject.Update();
	}

	private FSMObject.Function MessageHandler(string methodName) {
		return delegate(FSMObject self, float time) {
			SendMessage(methodName, time, SendMessageOptions.DontRequireReceiver);
		};
	}
}
