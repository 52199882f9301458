#if UNITY_ANALYTICS || UNITY_ANALYTICS_EVENT_TRACKER
using Unity.Services.Analytics;

public class QuestionAnsweredCustomEvent : Event
{
    public QuestionAnsweredCustomEvent()
        : base("question_answered")
    {
    }

    public int GameId
    {
        set { SetParameter("game_id", value); }
    }

    public int QuestionId
    {
        set { SetParameter("question_master_id", value); }
    }

    public int CategoryId
    {
        set { SetParameter("category_id", value); }
    }

    public string PlayerAgeLevel
    {
        set { SetParameter("player_age_level", value); }
    }

    public string AppVersion
    {
        set { SetParameter("app_version", value); }
    }
    
    public bool WasCorrect
    {
        set { SetParameter("was_correct", value); }
    }

    public string TimeAllowed
    {
        set { SetParameter("time_allowed", value); }
    }

    public int TimeSpend
    {
        set { SetParameter("time_spend", value); }
    }

    public int PlayerId
    {
        set { SetParameter("player_id", value); }
    }

    public bool AssistHalfHalf
    {
        set { SetParameter("assist_half_half", value); }
    }
    
    public bool AssistExtraTime
    {
        set { SetParameter("assist_extra_time", value); }
    }
    
    public bool IsRingQuestion
    {
        set { SetParameter("is_ring_question", value); }
    }
}

#endif
