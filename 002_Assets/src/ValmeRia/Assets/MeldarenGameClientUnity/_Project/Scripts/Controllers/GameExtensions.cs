/*
 * Defines string constants that name game states or views, and two sets that group some of them so
 * callers can test membership with Contains. Each constant's value is exactly its own name, so a
 * state string received elsewhere matches only when spelled and cased the same way.
 */
using System.Collections.Generic;

namespace Meldaren
{
	/// <summary>
	/// All members are compile-time constants or static read-only sets, so the class has no
	/// per-instance state.
	/// </summary>
	public static class States
	{
		public const string WaitingForPlayers = "WaitingForPlayers";
		public const string PlayGameView = "PlayGameView";
		public const string SelectRemotePlayerView = "SelectRemotePlayerView";
		public const string QuestionIntroView = "QuestionIntroView";
		public const string LeaderboardView = "LeaderboardView";
		public const string SelectQuestionView = "SelectQuestionView";
		public const string WinningView = "WinningView";
		public const string QuestionView = "QuestionView";
		public const string FinalRoundView = "FinalRoundView";
		public const string SelectRemoteQuestionView = "SelectRemoteQuestionView";
		public const string SelectRingQuestionView = "SelectRingQuestionView";
		public const string RingDragAndMatchView = "RingDragAndMatchView";
		public const string RingDragAndOrderView = "RingDragAndOrderView";
		public const string RingMultipleChoiceImagesView = "RingMultipleChoiceImagesView";
		public const string RingMultipleChoiceTextView = "RingMultipleChoiceTextView";
		public const string RingSingleChoiceTextView = "RingSingleChoiceTextView";
		public const string RingSliderRangeView = "RingSliderRangeView";
		public const string ExplanationView = "ExplanationView";
		public const string QuestionResultOverlayView = "QuestionResultOverlayView";
		public const string GoldenQuestionIntroView = "GoldenQuestionIntroView";
		public const string GoldenSpinView = "GoldenSpinView";
		public const string GoldenQuestionView = "GoldenQuestionView";
		public const string GoldenQuestionWinView = "GoldenQuestionWinView";

		/// <summary>
		/// These three states come before gameplay. The set uses default ordinal comparison, so
		/// "waitingforplayers" would not match WaitingForPlayers.
		/// </summary>
		public static readonly HashSet<string> PreGameStates = new HashSet<string>
		{
			WaitingForPlayers,
			PlayGameView,
			SelectRemotePlayerView
		};

		/// <summary>
		/// This set holds the six Ring views. The Ring intro video and SelectRingQuestionView are
		/// not members, so a Contains check on SelectRingQuestionView returns false.
		/// </summary>
		public static readonly HashSet<string> RingStates = new HashSet<string>
		{
			RingDragAndMatchView,
			RingDragAndOrderView,
			RingMultipleChoiceImagesView,
			RingMultipleChoiceTextView,
			RingSingleChoiceTextView,
			RingSliderRangeView
		};
	}
}
