// Stand-in for the Flash UI plug-in's movie clip (pumpkin.display): a timeline of blank frames whose labels exist once named. Not the real plug-in.
using System.Collections.Generic;
using pumpkin.events;

namespace pumpkin.display {

	public class MovieClip : DisplayObjectContainer {
		/// <summary>Frames between a newly named label and the last frame known before it.</summary>
		const int LabelSpacing = 10;

		readonly string linkage;
		readonly Dictionary<string, int> labelFrames = new Dictionary<string, int>();
		readonly Dictionary<string, EventDispatcherCallback> frameScripts = new Dictionary<string, EventDispatcherCallback>();
		int knownFrames;

		public MovieClip() {
			currentFrame = 1;
			isPlaying = true;
		}

		/// <summary>A clip of the symbol exported as e.g. "Flash/Utils.swf:mcBlackFadeClass", named after the symbol ("mcBlackFade").</summary>
		public MovieClip(string linkage) : this() {
			this.linkage = linkage;
			string symbol = linkage.Substring(linkage.LastIndexOf(':') + 1);
			name = symbol.EndsWith("Class") ? symbol.Substring(0, symbol.Length - 5) : symbol;
		}

		public bool mouseChildrenEnabled { get; set; }

		public int currentFrame { get; private set; }

		public bool isPlaying { get; private set; }

		public int totalFrames {
			get { return knownFrames < 1 ? 1 : knownFrames; }
		}

		/// <summary>The last label at or before the current frame, null if none.</summary>
		public string currentLabel {
			get {
				string label = null;
				int best = 0;
				foreach (KeyValuePair<string, int> pair in labelFrames) {
					if (pair.Value <= currentFrame && pair.Value > best) {
						best = pair.Value;
						label = pair.Key;
					}
				}
				return label;
			}
		}

		public void gotoAndStop(string label) {
			currentFrame = FrameOf(label);
			isPlaying = false;
		}

		public void gotoAndStop(int frame) {
			currentFrame = FrameOf(frame);
			isPlaying = false;
		}

		public void gotoAndPlay(string label) {
			currentFrame = FrameOf(label);
			isPlaying = true;
		}

		public void gotoAndPlay(int frame) {
			currentFrame = FrameOf(frame);
			isPlaying = true;
		}

		public void play() {
			isPlaying = true;
		}

		public void stop() {
			isPlaying = false;
		}

		/// <summary>Runs the handler whenever playback reaches the label's frame; a null handler removes it.</summary>
		public void addFrameScript(string label, EventDispatcherCallback handler) {
			FrameOf(label);
			if (handler == null) {
				frameScripts.Remove(label);
			} else {
				frameScripts[label] = handler;
			}
		}

		/// <summary>
		/// A label gets its frame when first named: frame 1 on a clip with no frames yet, else
		/// LabelSpacing frames after the last known frame.
		/// </summary>
		int FrameOf(string label) {
			int frame;
			if (!labelFrames.TryGetValue(label, out frame)) {
				frame = knownFrames == 0 ? 1 : knownFrames + LabelSpacing;
				labelFrames[label] = frame;
				knownFrames = frame;
			}
			return frame;
		}

		int FrameOf(int frame) {
			if (frame < 1) {
				frame = 1;
			}
			if (frame > knownFrames) {
				knownFrames = frame;
			}
			return frame;
		}

		/// <summary>One frame of playback: the next frame (1 after the last), then the script of the label there.</summary>
		internal void Advance() {
			if (!isPlaying) {
				return;
			}
			currentFrame = currentFrame >= totalFrames ? 1 : currentFrame + 1;
			EventDispatcherCallback script = null;
			foreach (KeyValuePair<string, int> pair in labelFrames) {
				if (pair.Value == currentFrame && frameScripts.TryGetValue(pair.Key, out script)) {
					break;
				}
			}
			if (script != null) {
				CEvent e = new CEvent("enterFrame");
				e.currentTarget = this;
				script(e);
			}
		}

		internal string Describe() {
			string text = linkage == null ? "" : " [" + linkage.Substring(linkage.LastIndexOf('/') + 1) + "]";
			text += " frame " + currentFrame;
			string label = currentLabel;
			return label == null ? text : text + " \"" + label + "\"";
		}
	}
}
