public static class StringUtils {
	/// <summary>
	/// Shows a number of seconds as minutes and two-digit seconds, whole seconds truncated:
	/// 125.4 gives "2:05". Negative times show as "0:00".
	/// </summary>
	public static string SecondsToTime(float seconds) {
		int totalSeconds = seconds > 0f ? (int)seconds : 0;
		return (totalSeconds / 60) + ":" + (totalSeconds % 60).ToString("00");
	}
}
