// Stand-in for the Unity engine (UnityEngine): Input fed by the host, KeyCode and Screen. Not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		Space,
		M, O, P, T, Y
	}

	/// <summary>Keys by Unity's names ("space", "up", "p", "0"...). The host presses, holds and releases them between frames.</summary>
	public static class Input
	{
		static HashSet<string> held = new HashSet<string>();
		static HashSet<string> pressed = new HashSet<string>();
		static HashSet<string> down = new HashSet<string>(), on = new HashSet<string>();
		static bool clicked, mouseDown, mouseOn;

		/// <summary>Key down during the next frame only.</summary>
		public static void Press(string key) { pressed.Add(Name(key)); }
		/// <summary>Key down during the next frame, then held until Release.</summary>
		public static void Hold(string key) {
			key = Name(key);
			if (held.Add(key)) pressed.Add(key);
		}
		public static void Release(string key) { held.Remove(Name(key)); }
		/// <summary>Mouse button 0 down during the next frame.</summary>
		public static void ClickMouse() { clicked = true; }

		/// <summary>Takes what the host fed since the last frame as this frame's input.</summary>
		internal static void Latch() {
			mouseDown = mouseOn = clicked;
			clicked = false;
			HashSet<string> wasPressed = down;
			down = pressed;
			pressed = wasPressed;
			pressed.Clear();
			on.Clear();
			on.UnionWith(held);
			on.UnionWith(down);
		}

		internal static void Reset() {
			held.Clear();
			pressed.Clear();
			down.Clear();
			on.Clear();
			clicked = mouseDown = mouseOn = false;
		}

		public static bool GetKey(string name) { return on.Contains(Name(name)); }
		public static bool GetKeyDown(string name) { return down.Contains(Name(name)); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(Name(key)); }

		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
		public static bool GetMouseButton(int button) { return button == 0 && mouseOn; }

		static string Name(string key) { return key.Trim().ToLowerInvariant(); }

		static string Name(KeyCode key) { return key.ToString().ToLowerInvariant(); }
	}

	public static class Screen
	{
		public static int width { get { return 800; } }
		public static int height { get { return 600; } }
		public static bool showCursor { get; set; } = true;
	}
}
