// Stand-in for the Flash UI plug-in's events (pumpkin.events): listeners by event type, plain dispatch. Not the real plug-in.
using System.Collections.Generic;

namespace pumpkin.events {

	/// <summary>Listener of display events, also the handler of a frame script.</summary>
	public delegate void EventDispatcherCallback(CEvent e);

	public class CEvent {
		public string type;
		public object currentTarget;

		public CEvent(string type) {
			this.type = type;
		}
	}

	public class MouseEvent : CEvent {
		public const string CLICK = "click";
		public const string MOUSE_DOWN = "mouseDown";
		public const string MOUSE_UP = "mouseUp";
		public const string MOUSE_ENTER = "mouseEnter";
		public const string MOUSE_LEAVE = "mouseLeave";

		public MouseEvent(string type) : base(type) {
		}
	}

	public class EventDispatcher {
		readonly Dictionary<string, List<EventDispatcherCallback>> listeners = new Dictionary<string, List<EventDispatcherCallback>>();

		/// <summary>As in Flash, adding the same listener twice for one type keeps one.</summary>
		public void addEventListener(string type, EventDispatcherCallback callback) {
			List<EventDispatcherCallback> list;
			if (!listeners.TryGetValue(type, out list)) {
				listeners[type] = list = new List<EventDispatcherCallback>();
			}
			if (callback != null && !list.Contains(callback)) {
				list.Add(callback);
			}
		}

		public void removeEventListener(string type, EventDispatcherCallback callback) {
			List<EventDispatcherCallback> list;
			if (listeners.TryGetValue(type, out list)) {
				list.Remove(callback);
			}
		}

		public void removeAllEventListeners(string type) {
			listeners.Remove(type);
		}

		public bool hasEventListener(string type) {
			List<EventDispatcherCallback> list;
			return listeners.TryGetValue(type, out list) && list.Count > 0;
		}

		/// <summary>Calls the listeners registered when dispatch starts; a listener may add or remove others.</summary>
		public void dispatchEvent(CEvent e) {
			List<EventDispatcherCallback> list;
			if (!listeners.TryGetValue(e.type, out list)) {
				return;
			}
			e.currentTarget = this;
			foreach (EventDispatcherCallback callback in list.ToArray()) {
				callback(e);
			}
		}
	}
}
