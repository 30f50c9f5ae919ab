// Stand-in for the Flash UI plug-in's text fields (pumpkin.text): text and colour kept, nothing drawn. Not the real plug-in.
using pumpkin.display;
using UnityEngine;

namespace pumpkin.text {

	public class TextFormat {
		public Color color = Color.white;
	}

	public class TextField : DisplayObject {
		public string text = "";
		/// <summary>One format object per field, so setting a member of it sticks.</summary>
		public TextFormat textFormat = new TextFormat();
	}
}
