// Stand-in for the portal's page-side API and highscore board (answers the game as its web page would). Not the real portal.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Portal
{
	/// <summary>
	/// Registers the portal's page functions into WebPage.Functions and answers the game a few frames
	/// later with GameObject.Find(objectName).SendMessage(method, value). Every function takes the
	/// name of the object and the method to answer first.
	/// </summary>
	public static class NorronorPortal
	{
		public const int AnswerFrames = 3;
		public const int BoardShownFrames = 10;

		class Answer
		{
			public int framesLeft;
			public string objectName;
			public string method;
			public string value;
		}

		static readonly List<int> scores = new List<int>();
		static readonly List<Answer> pending = new List<Answer>();

		/// <summary>Puts a fresh portal (empty board, no pending answers) in the page; again after each Engine.Reset.</summary>
		public static void Install() {
			scores.Clear();
			pending.Clear();
			WebPage.Functions["norronorInit"] = Init;
			WebPage.Functions["norronorSaveHighscore"] = SaveHighscore;
			WebPage.Functions["norronorShowHighscores"] = ShowHighscores;
			Engine.FrameEnded -= OnFrameEnded;
			Engine.FrameEnded += OnFrameEnded;
		}

		static void Init(object[] args) {
			AnswerLater(args, "ready", AnswerFrames);
		}

		static void SaveHighscore(object[] args) {
			int score = Convert.ToInt32(args[2]);
			scores.Add(score);
			Debug.Log("portal: score " + score + " added to the board");
			AnswerLater(args, "saved", AnswerFrames);
		}

		static void ShowHighscores(object[] args) {
			IEnumerable<string> lines = scores.OrderByDescending(s => s).Select((s, i) => (i + 1) + ". " + s);
			Debug.Log("portal board: " + (scores.Count == 0 ? "(empty)" : string.Join("  ", lines)));
			AnswerLater(args, "closed", BoardShownFrames);
		}

		static void AnswerLater(object[] args, string value, int frames) {
			pending.Add(new Answer { framesLeft = frames, objectName = (string)args[0], method = (string)args[1], value = value });
		}

		static void OnFrameEnded() {
			List<Answer> due = new List<Answer>();
			foreach (Answer answer in pending)
				if (--answer.framesLeft <= 0) due.Add(answer);
			pending.RemoveAll(due.Contains);
			foreach (Answer answer in due) {
				GameObject target = GameObject.Find(answer.objectName);
				if (target != null) target.SendMessage(answer.method, answer.value);
			}
		}
	}
}
