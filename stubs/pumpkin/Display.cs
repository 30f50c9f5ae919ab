// Stand-in for the Flash UI plug-in's display list (pumpkin.display): a tree of named objects with blank placeholder art. Not the real plug-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using pumpkin.events;
using pumpkin.text;
using UnityEngine;

namespace pumpkin.display {

	public class DisplayObject : EventDispatcher {
		/// <summary>Width and height of the blank placeholder art at scale 1.</summary>
		internal const float NaturalSize = 100f;
		static int instanceCount;

		public string name;
		public bool visible = true;
		public float alpha = 1f;
		public float x;
		public float y;
		public float scaleX = 1f;
		public float scaleY = 1f;

		public DisplayObject() {
			name = "instance" + (++instanceCount);
		}

		public DisplayObjectContainer parent { get; internal set; }

		public float width {
			get { return NaturalSize * scaleX; }
			set { scaleX = value / NaturalSize; }
		}

		public float height {
			get { return NaturalSize * scaleY; }
			set { scaleY = value / NaturalSize; }
		}

		/// <summary>The stage at the root of this object's tree, or null when it is not on one.</summary>
		internal Stage Root {
			get {
				DisplayObject o = this;
				while (o.parent != null) {
					o = o.parent;
				}
				return o as Stage;
			}
		}
	}

	public class DisplayObjectContainer : DisplayObject {
		readonly List<DisplayObject> children = new List<DisplayObject>();

		/// <summary>Adds on top; a child that has a parent is taken from it first.</summary>
		public DisplayObject addChild(DisplayObject child) {
			return addChildAt(child, int.MaxValue);
		}

		/// <summary>Index 0 is the bottom of the drawing order.</summary>
		public DisplayObject addChildAt(DisplayObject child, int index) {
			if (child.parent != null) {
				child.parent.removeChild(child);
			}
			children.Insert(Math.Max(0, Math.Min(index, children.Count)), child);
			child.parent = this;
			return child;
		}

		public DisplayObject removeChild(DisplayObject child) {
			if (child != null && children.Remove(child)) {
				child.parent = null;
			}
			return child;
		}

		/// <summary>
		/// The child of that name and type. With no art to take it from, a missing child is made
		/// blank, named and added on top, and is the same object on every later call.
		/// </summary>
		public T getChildByName<T>(string name) where T : DisplayObject, new() {
			foreach (DisplayObject child in children) {
				T found = child as T;
				if (found != null && child.name == name) {
					return found;
				}
			}
			T made = new T();
			made.name = name;
			addChild(made);
			return made;
		}

		/// <summary>This object and everything under it, in drawing order (parents before children, bottom first).</summary>
		internal void Collect(List<DisplayObject> list, bool visibleOnly) {
			foreach (DisplayObject child in children) {
				if (visibleOnly && !child.visible) {
					continue;
				}
				list.Add(child);
				DisplayObjectContainer container = child as DisplayObjectContainer;
				if (container != null) {
					container.Collect(list, visibleOnly);
				}
			}
		}
	}

	public class Stage : DisplayObjectContainer {
		readonly List<MovieClip> clicked = new List<MovieClip>();

		/// <summary>
		/// Presses the mouse on the topmost shown clip of that name: during the next frame's update of
		/// the overlay behaviour it gets MOUSE_ENTER, MOUSE_DOWN, MOUSE_UP and CLICK. False when no
		/// such clip is shown.
		/// </summary>
		public bool Click(string name) {
			List<DisplayObject> shown = new List<DisplayObject>();
			Collect(shown, true);
			for (int i = shown.Count - 1; i >= 0; i--) {
				MovieClip clip = shown[i] as MovieClip;
				if (clip != null && clip.name == name) {
					clicked.Add(clip);
					return true;
				}
			}
			return false;
		}

		/// <summary>One line per shown clip and text field, indented by depth.</summary>
		public List<string> Describe() {
			List<DisplayObject> shown = new List<DisplayObject>();
			Collect(shown, true);
			List<string> lines = new List<string>();
			foreach (DisplayObject o in shown) {
				int depth = 0;
				for (DisplayObject p = o.parent; p != this; p = p.parent) {
					depth++;
				}
				string line = new string(' ', depth * 2) + o.name;
				MovieClip clip = o as MovieClip;
				TextField field = o as TextField;
				if (clip != null) {
					line += clip.Describe();
				} else if (field != null) {
					line += ": \"" + field.text + "\"";
					if (field.textFormat.color != Color.white) {
						line += " color " + field.textFormat.color;
					}
				}
				if (o.alpha != 1f) {
					line += " alpha " + o.alpha.ToString("0.##", CultureInfo.InvariantCulture);
				}
				lines.Add(line);
			}
			return lines;
		}

		internal void DispatchClicks() {
			MovieClip[] clips = clicked.ToArray();
			clicked.Clear();
			foreach (MovieClip clip in clips) {
				clip.dispatchEvent(new MouseEvent(MouseEvent.MOUSE_ENTER));
				clip.dispatchEvent(new MouseEvent(MouseEvent.MOUSE_DOWN));
				clip.dispatchEvent(new MouseEvent(MouseEvent.MOUSE_UP));
				clip.dispatchEvent(new MouseEvent(MouseEvent.CLICK));
			}
		}
	}
}
