// Stand-in for the Flash UI plug-in's playback (pumpkin.swf): moves the clips on a stage one frame on. Not the real plug-in.
using System.Collections.Generic;
using pumpkin.display;

namespace pumpkin.swf {

	public static class TimelinePlayer {
		/// <summary>
		/// One frame of every playing clip on the stage, hidden ones too. Frame scripts may change
		/// the tree, so the clips are listed first, and one taken off the stage meanwhile stays put.
		/// </summary>
		public static void Advance(Stage stage) {
			List<DisplayObject> all = new List<DisplayObject>();
			stage.Collect(all, false);
			foreach (DisplayObject o in all) {
				MovieClip clip = o as MovieClip;
				if (clip != null && clip.Root == stage) {
					clip.Advance();
				}
			}
		}
	}
}
