using System;
using Meldaren.Data;

namespace Meldaren.UI
{
    // The turn-time slider of the new-game setup: the game-duration slider whose steps are the TurnTime types.
    public class UITurnTimerSlider : UIGameDurationSlider
    {
        public new Action<TurnTime.Type> OnValueChanged;

        private void Awake()
        {
            base.OnValueChanged = value => OnValueChanged?.Invoke((TurnTime.Type)value);
        }

        public void UpdateSlider(TurnTime.Type type)
        {
            if (type <= TurnTime.Type.Fast)  // its steps; the timer switched off (NoLimit) leaves it where it was
                UpdateSlider((int)type);
        }
    }
}
