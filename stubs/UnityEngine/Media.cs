// Stand-in for the Unity engine (UnityEngine): renderers, materials, camera, particles, audio and animation, with no drawing or sound. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material materialValue;

		public bool enabled { get; set; } = true;
		/// <summary>Made on first use when none was set.</summary>
		public Material material {
			get { return materialValue ?? (materialValue = new Material()); }
			set { materialValue = value; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer { }

	public class Material : Object
	{
		public Texture mainTexture { get; set; }
	}

	public class Texture : Object { }

	public class Camera : Behaviour { }

	public class ParticleSystem : Component
	{
		public bool playOnAwake { get; set; } = true;
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }

		internal override void AwakeInternal() {
			if (playOnAwake) isPlaying = true;
		}
	}

	public class AudioClip : Object
	{
		public AudioClip(string name, float length) {
			this.name = name;
			this.length = length;
		}

		/// <summary>Seconds.</summary>
		public float length { get; private set; }
	}

	/// <summary>Plays nothing audible: isPlaying runs from Play() until Stop(), or for the clip's length (real time) when not looping.</summary>
	public class AudioSource : Behaviour
	{
		bool playing;
		float startedAt;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		/// <summary>Silences the source; it plays on meanwhile.</summary>
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;

		public bool isPlaying {
			get { return playing && clip != null && (loop || Time.realtimeSinceStartup - startedAt < clip.length); }
		}

		public void Play() {
			if (clip == null) return;
			playing = true;
			startedAt = Time.realtimeSinceStartup;
		}
		public void Stop() { playing = false; }

		internal override void AwakeInternal() {
			if (playOnAwake && enabled) Play();
		}
	}

	public class AnimationState
	{
		float timeValue;

		internal AnimationState(string name) { this.name = name; }

		public string name { get; private set; }
		public int layer { get; set; }
		public float speed { get; set; } = 1f;
		public float weight { get; set; }
		public bool enabled { get; set; }
		/// <summary>Placeholder length in seconds (no art here).</summary>
		public float length { get { return 1f; } }
		public float time {
			get { return timeValue; }
			set { timeValue = value; }
		}
		/// <summary>Grows past 1 while the state plays; nothing wraps or stops it.</summary>
		public float normalizedTime {
			get { return timeValue / length; }
			set { timeValue = value * length; }
		}

		internal bool fading, stopWhenFaded;
		internal float fadeTarget, fadeRate;

		internal void FadeTo(float target, float seconds, bool stopAtZero) {
			if (seconds <= 0f) {
				weight = target;
				fading = false;
				if (stopAtZero && target <= 0f) Stop();
				return;
			}
			fading = true;
			fadeTarget = target;
			fadeRate = 1f / seconds;
			stopWhenFaded = stopAtZero;
		}

		internal void Stop() {
			enabled = false;
			timeValue = 0f;
			weight = 0f;
			fading = false;
		}
	}

	/// <summary>Legacy animation: one state per clip name asked for, advanced once per frame after the scripts' Update.</summary>
	public class Animation : Behaviour, IEnumerable
	{
		[NonSerialized] Dictionary<string, AnimationState> states;
		[NonSerialized] List<AnimationState> order;

		/// <summary>The state of that clip, made on demand.</summary>
		public AnimationState this[string name] {
			get {
				if (states == null) {
					states = new Dictionary<string, AnimationState>();
					order = new List<AnimationState>();
				}
				if (!states.TryGetValue(name, out AnimationState s)) {
					s = new AnimationState(name);
					states[name] = s;
					order.Add(s);
				}
				return s;
			}
		}

		/// <summary>Its states, in the order they were first asked for.</summary>
		public IEnumerator GetEnumerator() { return (order ?? new List<AnimationState>()).GetEnumerator(); }

		public bool IsPlaying(string name) { return states != null && states.TryGetValue(name, out AnimationState s) && s.enabled; }

		/// <summary>Stops the other states of its layer and plays this one at full weight (from the start unless it was playing).</summary>
		public bool Play(string animation) {
			AnimationState s = this[animation];
			foreach (AnimationState other in order)
				if (other != s && other.layer == s.layer) other.Stop();
			if (!s.enabled) s.time = 0f;
			s.enabled = true;
			s.weight = 1f;
			s.fading = false;
			return true;
		}

		/// <summary>Fades this state in over fadeLength and the others of its layer out, stopping them.</summary>
		public void CrossFade(string animation, float fadeLength) {
			AnimationState s = this[animation];
			foreach (AnimationState other in order)
				if (other != s && other.layer == s.layer && other.enabled) other.FadeTo(0f, fadeLength, true);
			s.enabled = true;
			s.FadeTo(1f, fadeLength, false);
		}

		/// <summary>Moves the state's weight to targetWeight over fadeLength; a state blended to 0 keeps playing.</summary>
		public void Blend(string animation, float targetWeight, float fadeLength) {
			AnimationState s = this[animation];
			if (targetWeight > 0f) s.enabled = true;
			s.FadeTo(targetWeight, fadeLength, false);
		}

		public void Stop() {
			if (order != null)
				foreach (AnimationState s in order) s.Stop();
		}
		public void Stop(string name) {
			if (states != null && states.TryGetValue(name, out AnimationState s)) s.Stop();
		}

		public void Sample() { }
		public void SyncLayer(int layer) { }

		internal void Advance(float dt) {
			if (order == null) return;
			foreach (AnimationState s in order) {
				if (!s.enabled) continue;
				s.time += dt * s.speed;
				if (s.fading) {
					float step = s.fadeRate * dt;
					s.weight = Math.Abs(s.fadeTarget - s.weight) <= step ? s.fadeTarget : s.weight + Math.Sign(s.fadeTarget - s.weight) * step;
					if (s.weight == s.fadeTarget) {
						s.fading = false;
						if (s.stopWhenFaded && s.fadeTarget <= 0f) s.Stop();
					}
				}
			}
		}
	}
}
