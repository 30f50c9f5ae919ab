// Stand-in for the Flash UI plug-in's overlay camera behaviour: owns the stage, delivers clicks and plays the clips each frame. Not the real plug-in.
using pumpkin.display;
using pumpkin.swf;
using UnityEngine;

public class MovieClipOverlayCameraBehaviour : MonoBehaviour
{
	/// <summary>Name of the GameObject that carries the behaviour.</summary>
	public static string overlayCameraName;

	static MovieClipOverlayCameraBehaviour found;

	public Stage stage = new Stage();

	/// <summary>The behaviour on the object named overlayCameraName; found again once the one kept is destroyed.</summary>
	public static MovieClipOverlayCameraBehaviour instance {
		get {
			if (found == null && overlayCameraName != null) {
				GameObject go = GameObject.Find(overlayCameraName);
				found = go == null ? null : go.GetComponent<MovieClipOverlayCameraBehaviour>();
			}
			return found;
		}
	}

	private void Update()
	{
		stage.DispatchClicks();
		TimelinePlayer.Advance(stage);
	}
}
