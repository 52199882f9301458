#if UNITY_ANALYTICS || UNITY_ANALYTICS_EVENT_TRACKER
using Unity.Services.Analytics;

public class FinalRoundCustomEvent : Event
{
    public FinalRoundCustomEvent()
        : base("final_round_question_answered")
    {
    }

    public int QuestionId
    {
        set { SetParameter("question_master_id", value); }
    }
    
    public bool WasCorrect
    {
        set { SetParameter("was_correct", value); }
    }

    public int GameId
    {
        set { SetParameter("game_id", value); }
    }

    public string PlayerAgeLevel
    {
        set { SetParameter("player_age_level", value); }
    }
}

#endif
