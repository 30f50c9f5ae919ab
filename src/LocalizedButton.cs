using UnityEngine;
using pumpkin.display;
using pumpkin.events;

/// <summary>
/// A Flash button whose label is translated. Its mouse events go to the interface's
/// OnTranslationBtns* methods, which act on the clip's name.
/// </summary>
public class LocalizedButton {

	public enum ButtonType { big, small }
	public enum Alignment { left, center }

	public MovieClip mc;

	protected FR2_Interface ui;
	protected EventDispatcherCallback onEnter;
	protected EventDispatcherCallback onLeave;
	protected EventDispatcherCallback onDown;
	protected EventDispatcherCallback onUp;

	public LocalizedButton(MovieClip _mc) {
		mc = _mc;
		ui = GameObject.FindGameObjectWithTag("Interface").GetComponent<FR2_Interface>();
		onEnter = delegate(CEvent e) { ui.OnTranslationBtnsEnter(this); };
		onLeave = delegate(CEvent e) { ui.OnTranslationBtnsLeave(this); };
		onDown = delegate(CEvent e) { ui.OnTranslationBtnsPressed(this); };
		onUp = delegate(CEvent e) { ui.OnTranslationBtnsRelease(this); };
	}

	/// <summary>
	/// Hooks the clip's mouse events, once each however often it is called; it also puts back
	/// those the interface took off with RemoveAllEventFromButton.
	/// </summary>
	public void Listen() {
		Hook(MouseEvent.MOUSE_ENTER, onEnter);
		Hook(MouseEvent.MOUSE_LEAVE, onLeave);
		Hook(MouseEvent.MOUSE_DOWN, onDown);
		Hook(MouseEvent.MOUSE_UP, onUp);
	}

	protected void Hook(string type, EventDispatcherCallback callback) {
		mc.removeEventListener(type, callback);
		mc.addEventListener(type, callback);
	}
}
