namespace Meldaren.Data
{
    // The player's verdict on a question after its result. Two spellings are in use (QuestionResultOverlayView,
    // ExplanationView); the upper-case ones name the same values.
    public enum QuestionFeedbackType
    {
        Neutral,
        Like,
        Dislike,
        NON_VISIBLE = Neutral,
        LIKE = Like,
        DISLIKE = Dislike
    }
}
