/*
 * Fades a full-screen black Flash overlay in and out on the UI stage. StartFade records the
 * current alpha and time and computes a target alpha and end time. LateUpdate then calls
 * UpdateFade each frame, which interpolates linearly on real time, so Time.timeScale does not slow
 * the fade. A fadeEndTime of -1 means no fade is running. LateUpdate also re-adds the overlay
 * whenever the overlay camera's stage instance changes.
 */
using System;
using pumpkin.display;
using UnityEngine;

public class UIFader : MonoBehaviour
{
	#region Types

	public enum FadeType
	{
		FadeIn,
		FadeOut
	}

	public class FadeMessage
	{
		public FadeMessage(FadeType _type, float _duration, Action _callback = null)
		{
			type = _type;
			duration = _duration;
			callback = _callback;
		}

		#region Properties

		public FadeType Type {
			get { return type; }
		}

		public float Duration {
			get { return duration; }
		}

		public Action Callback {
			get { return callback; }
		}

		#endregion

		#region Attributes

		protected FadeType type;
		protected float duration;
		protected Action callback;

		#endregion
	};

	#endregion

	#region Methods

	protected void UpdateFade()
	{
		// check if we are supposed to be doing a fade right now
		if (fadeEndTime > 0) {
			// if the ending time has already passed, just go straight to end value
			if (fadeEndTime > fadeStartTime) {
				float currTime = Time.realtimeSinceStartup;

				// Linear progress between the start and end times, clamped to 0..1.
				float alpha = Mathf.Clamp01((currTime - fadeStartTime) / (fadeEndTime - fadeStartTime));
				var beta = 1 - alpha;

				fadeOverlay.alpha = fadeStartValue * beta + fadeEndValue * alpha;

				if (currTime > fadeEndTime) {
					// done!
					fadeOverlay.alpha = fadeEndValue;
					// fadeEndTime is reset before the callback runs, so a callback that starts
					// another fade is not cancelled.
					fadeEndTime = -1;

					// hide container
					if (fadeEndValue < 0.01) {
						fadeOverlay.visible = false;
					}

					// call back!					
					if (fadeCompleted != null) {						
						fadeCompleted();							
					}
				}
			} else {
				// Reached when the computed duration is zero, for example a FadeIn started at
				// alpha 0, so the end value is applied at once.
				fadeOverlay.alpha = fadeEndValue;
				fadeEndTime = -1;
                // hide container
				if (fadeEndValue < 0.01) {
					fadeOverlay.visible = false;
				}
                // call back!
				if (fadeCompleted != null) {					
					fadeCompleted();						
				}
			}
		}
	}

	private void StartFade(FadeMessage message)
	{
		if (fadeOverlay == null) {
			return;
		}

		if (!fadeOverlay.visible) {
			fadeOverlay.visible = true;
		}

		fadeStartTime = Time.realtimeSinceStartup;
		fadeStartValue = fadeOverlay.alpha;

		// FadeIn targets alpha 0 and FadeOut alpha 1. The duration is scaled by the remaining
		// alpha distance, so a 2 s FadeIn started at alpha 0.4 ends 0.8 s later.
		switch (message.Type) {
		case FadeType.FadeIn:

			fadeEndValue = 0;
			fadeEndTime = fadeStartTime + (message.Duration * (fadeStartValue - fadeEndValue));
			break;

		case FadeType.FadeOut:

			fadeEndValue = 1;
			fadeEndTime = fadeStartTime + (message.Duration * (fadeEndValue - fadeStartValue));
			break;
		}

		fadeCompleted = message.Callback;
	}

	#endregion

	#region Attributes

	protected Stage stage;
	protected MovieClip fadeOverlay;

	protected float fadeStartTime;
	protected float fadeEndTime = -1;
	protected float fadeStartValue;
	protected float fadeEndValue;
	protected Action fadeCompleted;

	#endregion

	#region Unity Implementation

	private void Awake()
	{
		MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
		stage = MovieClipOverlayCameraBehaviour.instance.stage;
		
		fadeOverlay = new pumpkin.display.MovieClip("Flash/Utils.swf:mcBlackFadeSpriteClass");
		fadeOverlay.visible = true;

		// scale the sprite to be slightly larger then the whole "screen" as big as needed
		var fStageWidth = Screen.width/stage.scaleX;
		var fStageHeight = Screen.height/stage.scaleY;
		// Scales the overlay to 1.5 times the screen size in stage units, so it covers the whole
		// screen.
		fadeOverlay.scaleX = (fStageWidth*1.5f)/fadeOverlay.width;
		fadeOverlay.scaleY = (fStageHeight*1.5f)/fadeOverlay.height;      
			
		stage.addChild(fadeOverlay);
	}

	private void LateUpdate()
	{	
		if(stage != MovieClipOverlayCameraBehaviour.instance.stage)
		{
			stage = MovieClipOverlayCameraBehaviour.instance.stage;
			stage.addChild(fadeOverlay);
		}
		
		UpdateFade();
	}

	#endregion
}
