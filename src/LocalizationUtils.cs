using System.Collections.Generic;
using UnityEngine;
using pumpkin.display;
using pumpkin.text;

/// <summary>
/// Sets translated texts on Flash text fields and buttons, and translates them again when the
/// language changes.
/// </summary>
public class LocalizationUtils : MonoBehaviour {

	protected Dictionary<TextField, string> fields = new Dictionary<TextField, string>();
	protected Dictionary<MovieClip, LocalizedButton> buttons = new Dictionary<MovieClip, LocalizedButton>();

	/// <summary>
	/// A key in braces shows its translation and stays translated; any other text, such as "200", is
	/// shown as given.
	/// </summary>
	public void AddTranslationText(TextField tf, string text) {
		if (text.StartsWith("{") && text.EndsWith("}")) {
			fields[tf] = text;
			tf.text = Localizations.Instance.Translate(text);
		} else {
			fields.Remove(tf);
			tf.text = text;
		}
	}

	/// <summary>
	/// The label is the clip's "tfLabel" text field. Size, alignment and whether the button leads
	/// on (every button but Back) belong to how the clip is drawn; labelling needs none of them.
	/// </summary>
	public void AddTranslationButton(MovieClip mc, string key, LocalizedButton.ButtonType type, LocalizedButton.Alignment align, bool forward) {
		AddTranslationText(mc.getChildByName<TextField>("tfLabel"), key);
		LocalizedButton button;
		if (!buttons.TryGetValue(mc, out button)) {
			button = new LocalizedButton(mc);
			buttons[mc] = button;
		}
		button.Listen();
	}

	private void OnLanguageChanged() {
		foreach (KeyValuePair<TextField, string> field in fields) {
			field.Key.text = Localizations.Instance.Translate(field.Value);
		}
	}
}
